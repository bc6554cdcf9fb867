/*
 * Drives a small restaurant from typed commands. Main builds an ExampleHost on a run directory,
 * which is the first argument or "run", and hands it each input line until input ends or a line
 * reads "quit"; leaving the using block stops the restaurant. The host starts the main terminal,
 * creates MainDevice inside it and then starts the waiter terminal. Execute splits a line into
 * words, and Run dispatches on the first word: "main" and "waiter" commands go to that terminal's
 * TerminalAgent, and any "main" command the terminal part doesn't know goes to its cash register
 * calls. MainDevice fills BoiteNoireFactory's default settings, starts the device and installs it
 * on TerminalAgent.Current with RoundingHelpers.CalculateBelgianRounding as its rounding handler.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Brarovo.Front.Api.BoiteNoire;
using Brarovo.Front.Api.BoiteNoire.Helpers;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Host;
using FDM.Client;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var host = new ExampleHost(args.Length > 0 ? args[0] : "run", true))
            {
                string line;
                // The line is trimmed only for the quit test, so "  quit " ends the loop while
                // every other line reaches Execute unchanged; a null from ReadLine at the end of
                // input also ends it.
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    // With redirected input each command is echoed after "$ ", so the output reads
                    // as a transcript of commands and their results.
                    if (Console.IsInputRedirected)
                        Console.WriteLine("$ " + line);
                    host.Execute(line);
                }
            }
        }
    }

    /// <summary>
    /// Plays the front for a main and a waiter terminal and runs typed commands on them.
    /// </summary>
    public sealed class ExampleHost : IDisposable
    {
        /// <summary>
        /// Printed whenever Run returns false, or when Execute catches a parse error or a missing
        /// word.
        /// </summary>
        public const string Usage = "usage: main|waiter login ID NAME NATIONAL-NUMBER | session open|close | order TABLE | delivery | "
            + "add ORDER CODE NAME QUANTITY PRICE TAX | remove ORDER CODE | leave | move ORDER TABLE | bill ORDER | delete ORDER | "
            + "main pay ORDER ID[:SUM]... [refund] [prepay] | main payin|payout SUM | main x|z | fdm off|on | wait SECONDS | quit";

        /// <summary>
        /// Starts the main terminal, its device (unless startDevice is false) and then the waiter terminal.
        /// </summary>
        public ExampleHost(string runDirectory, bool echo, bool startDevice = true)
        {
            // A relative run directory is resolved against the current directory before the
            // restaurant uses it.
            Restaurant = new Restaurant(Path.GetFullPath(runDirectory)) { Echo = echo };
            var pluginType = typeof(BoiteNoirePlugin).AssemblyQualifiedName;
            // The group's first terminal hosts the device: MainDevice is created through the
            // terminal started there, and its device is started, when asked, before the second
            // terminal starts.
            Device = Restaurant.StartTerminal(Restaurant.Group.Terminals[0], pluginType).Create<MainDevice>();
            if (startDevice)
                StartDevice();
            Restaurant.StartTerminal(Restaurant.Group.Terminals[1], pluginType);
        }

        /// <summary>
        /// The front's licence check refused the factory: this does what the front does after a granted registration.
        /// </summary>
        public void StartDevice()
        {
            // A fixed serial, FDM key and pass phrase, with language "en" and culture "fr-BE",
            // become the settings that MainDevice.Start writes before it creates the device.
            Device.Start("BNS0012345", "fdm-key", "pass-phrase", "en", "fr-BE");
        }

        public Restaurant Restaurant { get; }
        public MainDevice Device { get; }

        public void Execute(string line)
        {
            // Runs of spaces and tabs count as one separator, so "main   pay\t3" gives ["main",
            // "pay", "3"]; a name given to add or login therefore can't contain a space.
            var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines, and lines whose first word starts with "#", are skipped without
            // printing usage.
            if (words.Length == 0 || words[0].StartsWith("#"))
                return;
            try
            {
                if (!Run(words))
                    Console.WriteLine(Usage);
            }
            catch (Exception exception) when (exception is FormatException || exception is IndexOutOfRangeException || exception is ArgumentException)
            {
                // Parse errors, words missing after a command (IndexOutOfRangeException) and
                // argument errors print their message and the usage. Any other exception leaves
                // Execute and ends Main, and the using block disposes the host on the way out.
                Console.WriteLine(exception.Message);
                Console.WriteLine(Usage);
            }
        }

        private bool Run(string[] words)
        {
            switch (words[0])
            {
                case "fdm":
                    Device.SetFdm(words[1] == "on");
                    return words[1] == "on" || words[1] == "off";
                case "wait":
                    // Seconds are parsed as a decimal and may be fractional: "wait 0.5" sleeps 500
                    // ms and holds up the input loop meanwhile.
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds((double)Number(words[1])));
                    return true;
                case "main":
                    // Terminal commands are tried first, and cash register commands only when none
                    // of them matched, so "main pay …" reaches RunCashRegister while "waiter pay
                    // …" prints usage.
                    return Run(Restaurant.Main, words) || RunCashRegister(words);
                case "waiter":
                    return Run(Restaurant.Waiter, words);
                default:
                    return false;
            }
        }

        private bool Run(TerminalAgent terminal, string[] words)
        {
            switch (words[1])
            {
                case "login":
                    // The integer becomes the first field of a Guid whose other fields are zero:
                    // "login 7 …" gives 00000007-0000-0000-0000-000000000000. The third word is
                    // the user's name and the fourth the insurance number.
                    terminal.Login(new User { Id = new Guid(int.Parse(words[2]), 0, 0, new byte[8]), Name = words[3], InsuranceNumber = words[4] });
                    return true;
                case "session":
                    terminal.SetSession(words[2] == "open");
                    return words[2] == "open" || words[2] == "close";
                case "order":
                    Console.WriteLine("order #" + terminal.NewOrder(int.Parse(words[2])));
                    return true;
                case "delivery":
                    // A delivery order is created with a null table, where "order TABLE" passes
                    // the table number.
                    Console.WriteLine("order #" + terminal.NewOrder(null));
                    return true;
                case "add":
                    // Quantity and price are parsed with the invariant culture, so "add 3 P1 Cola
                    // 2 2.50 A" adds 2 at 2.50 with tax id A to order 3.
                    terminal.AddItem(int.Parse(words[2]), words[3], words[4], Number(words[5]), Number(words[6]), words[7]);
                    return true;
                case "remove":
                    terminal.RemoveItem(int.Parse(words[2]), words[3]);
                    return true;
                case "leave":
                    terminal.LeaveOrder();
                    return true;
                case "move":
                    terminal.MoveOrder(int.Parse(words[2]), int.Parse(words[3]));
                    return true;
                case "bill":
                    terminal.Bill(int.Parse(words[2]));
                    return true;
                case "delete":
                    terminal.DeleteOrder(int.Parse(words[2]));
                    return true;
                default:
                    return false;
            }
        }

        private bool RunCashRegister(string[] words)
        {
            var terminal = Restaurant.Main;
            switch (words[1])
            {
                case "pay":
                    // Every word after the order number, except the two flags, is "ID" or
                    // "ID:SUM", giving a payment type id and an optional sum. "main pay 3 1:10.50
                    // 2 refund" pays order 3 with (1, 10.50) and (2, null), with refund on and
                    // prepay off; the flags may stand anywhere after the order number.
                    var parts = words.Skip(3).Where(word => word != "refund" && word != "prepay")
                        .Select(word => word.Split(':'))
                        .Select(part => (int.Parse(part[0]), part.Length > 1 ? Number(part[1]) : (decimal?)null))
                        .ToArray();
                    terminal.Pay(int.Parse(words[2]), parts, words.Contains("refund"), words.Contains("prepay"));
                    return true;
                case "payin":
                    // The "|| true" counts the command as recognised whatever the call returns, so
                    // usage isn't printed when the terminal answers false.
                    return terminal.PayIn(Number(words[2])) || true;
                case "payout":
                    return terminal.PayOut(Number(words[2])) || true;
                case "x":
                    return terminal.XReport() || true;
                case "z":
                    return terminal.ZReport() || true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The invariant culture makes "." the decimal point whatever the machine's culture is.
        /// </summary>
        private static decimal Number(string text) => decimal.Parse(text, CultureInfo.InvariantCulture);

        public void Dispose()
        {
            Restaurant.Stop();
        }
    }

    /// <summary>
    /// The main terminal's device, created in that terminal's domain through the plug-in's factory.
    /// </summary>
    public sealed class MainDevice : MarshalByRefObject
    {
        /// <summary>
        /// This fixed id is handed to factory.Create, and BoiteNoire passes its text to
        /// BoiteNoireConfig, so every run uses the same config key.
        /// </summary>
        public static readonly Guid DeviceId = new Guid("5b0e7a3c-2f1d-4c6e-9a8b-1d2e3f4a5b6c");

        /// <summary>
        /// A null lease keeps this remote object from expiring while the other domain still holds
        /// its proxy.
        /// </summary>
        public override object InitializeLifetimeService() => null;

        public void Start(string posSerial, string fdmKey, string passPhrase, string language, string culture)
        {
            var factory = new BoiteNoireFactory();
            var settings = (CashRegisterSettings)factory.DefaultDeviceSettings;
            // Single throws when the default settings lack a string setting of that name or hold
            // two of them, so Start fails before any device is created.
            settings.Settings.OfType<DeviceStringSetting>().Single(setting => setting.Name == "PosSerial").Value = posSerial;
            settings.Settings.OfType<DeviceStringSetting>().Single(setting => setting.Name == "FdmKey").Value = fdmKey;
            settings.Settings.OfType<DeviceStringSetting>().Single(setting => setting.Name == "PassPhrase").Value = passPhrase;
            Select(settings, "Language", language);
            Select(settings, "Culture", culture);
            // The device is created and started before it is installed on TerminalAgent.Current,
            // so the terminal gets it only after its Start has returned.
            var device = factory.Create(DeviceId, settings);
            device.Start();
            TerminalAgent.Current.CashRegister = device;
            TerminalAgent.Current.RoundingHandler = RoundingHelpers.CalculateBelgianRounding;
        }

        private static void Select(CashRegisterSettings settings, string name, string value)
        {
            // Marks the value whose name matches as the selection and clears every other value.
            // When no value matches, nothing is selected, and BoiteNoire then falls back to "en"
            // for the language and to the current culture for the culture.
            foreach (var item in settings.Settings.OfType<DeviceCustomEnumSetting>().Single(setting => setting.Name == name).Values)
                item.IsDefault = item.Name == value;
        }

        public void SetFdm(bool isOn)
        {
            // Runs in the domain where MainDevice was created, so it sets IsOn on that domain's
            // FdmDevice.Instance.
            FdmDevice.Instance.IsOn = isOn;
        }
    }
}
