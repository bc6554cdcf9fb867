// Stand-in for the fiscal data module (FDM) device and the client that talks to it: an in-process device that
// signs events, keeps ticket counters and a journal since the last Z report, and builds X and Z reports from it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace FDM.Client
{
    public sealed class FdmUnavailableException : Exception
    {
        public FdmUnavailableException() : base("The FDM does not answer") { }
    }

    public sealed class FdmDevice
    {
        public static FdmDevice Instance { get; } = new FdmDevice();

        private readonly object sync = new object();
        private readonly Dictionary<string, int> counters = new Dictionary<string, int>();
        private readonly List<(PosEvent posEvent, LocalSignResult result)> journal = new List<(PosEvent, LocalSignResult)>();
        private int ticketCount;
        private int zNumber;

        /// <summary>Switched off, the device answers no call.</summary>
        public bool IsOn { get; set; } = true;
        public string SerialNumber { get; } = "BFM01000001";
        /// <summary>Every event the device accepted, in turn: signed POS events, drawer and clock events.</summary>
        public List<object> Received { get; } = new List<object>();

        private void CheckOn()
        {
            if (!IsOn)
                throw new FdmUnavailableException();
        }

        internal LocalSignResult Sign(PosEvent posEvent, FdmClient client)
        {
            lock (sync)
            {
                CheckOn();
                var type = (posEvent.IsProForma ? "P" : "N") + (posEvent.IsRefund ? "R" : "S");
                counters.TryGetValue(type, out var number);
                counters[type] = ++number;
                ticketCount++;
                var lines = string.Join("\n", posEvent.Products.Select(line => string.Join(";", line.ProductId, line.ProductName,
                    line.Quantity.ToString(CultureInfo.InvariantCulture), line.SellingPrice.ToString(CultureInfo.InvariantCulture), line.VatRateId)));
                var pluHash = Hex(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(lines)));
                var result = new LocalSignResult
                {
                    VatSplits = posEvent.Products
                        .GroupBy(line => line.VatRateId)
                        .OrderBy(group => group.Key)
                        .Select(group =>
                        {
                            var rate = client.VatRates[group.Key];
                            var gross = group.Sum(line => line.SellingPrice - line.Discounts.Sum(discount => discount.DiscountAmount));
                            var taxable = Math.Round(gross * 100 / (100 + rate), 2);
                            return new VatSplit { PrintVatRateId = group.First().PrintVatRateId, VATRate = rate, TaxableAmount = taxable, VATAmount = gross - taxable };
                        }).ToList(),
                    Signature = new SignatureData
                    {
                        PrintPluHash = pluHash,
                        SignDateTime = DateTime.Now,
                        TicketNumber = number,
                        TicketCount = ticketCount,
                        PrintEventType = type,
                        FDMSerialNumber = SerialNumber,
                        VSCIdentificationNumber = "VSC" + client.PosSerial
                    }
                };
                var signed = string.Join(";", type, number, ticketCount, pluHash, result.Signature.SignDateTime.ToString("s"),
                    result.VatSplits.Sum(split => split.TaxableAmount + split.VATAmount).ToString(CultureInfo.InvariantCulture));
                result.Signature.Signature = Hex(new HMACSHA1(Encoding.UTF8.GetBytes(client.FdmKey + client.PassPhrase)).ComputeHash(Encoding.UTF8.GetBytes(signed)));
                journal.Add((posEvent, result));
                Received.Add(posEvent);
                return result;
            }
        }

        internal void Record(object drawerOrClockEvent)
        {
            lock (sync)
            {
                CheckOn();
                Received.Add(drawerOrClockEvent);
            }
        }

        internal string Report(bool isZ, FdmClient client, CultureInfo culture)
        {
            lock (sync)
            {
                CheckOn();
                var now = DateTime.Now;
                var receipts = journal.Where(entry => !entry.posEvent.IsProForma).ToList();
                string Number(decimal value) => value.ToString("F2", culture);
                var lines = new List<string>
                {
                    string.Join(";", "0001", 1, isZ ? "Z" : "X", isZ ? zNumber + 1 : zNumber, SerialNumber, client.PosSerial, "",
                        now.ToString("d", culture), now.ToString("T", culture)),
                    "0002;" + client.CompanyName,
                    "0003;" + client.CompanyVatNumber,
                    "0030;;Payment;Amount"
                };
                var payments = receipts
                    .SelectMany(entry => entry.posEvent.Payments.Select(payment => (payment, sign: entry.posEvent.IsRefund ? -1 : 1)))
                    .GroupBy(item => item.payment.PaymentId)
                    .OrderBy(group => group.Key)
                    .Select(group => (id: group.Key, name: group.First().payment.PaymentName, amount: group.Sum(item => item.sign * item.payment.PayAmount)))
                    .ToList();
                lines.AddRange(payments.Select(payment => string.Join(";", "0031", payment.id, payment.name, Number(payment.amount))));
                lines.Add("0032;Total;" + Number(payments.Sum(payment => payment.amount)));
                lines.Add("0040;;;Taxable sales;Taxable refunds;VAT;Total taxable");
                var vats = receipts
                    .SelectMany(entry => entry.result.VatSplits.Select(split => (split, entry.posEvent.IsRefund)))
                    .GroupBy(item => item.split.PrintVatRateId + " " + item.split.VATRate.ToString("0.##", culture) + "%")
                    .OrderBy(group => group.Key)
                    .Select(group => (rate: group.Key,
                        sales: group.Where(item => !item.IsRefund).Sum(item => item.split.TaxableAmount),
                        refunds: group.Where(item => item.IsRefund).Sum(item => item.split.TaxableAmount),
                        vat: group.Sum(item => (item.IsRefund ? -1 : 1) * item.split.VATAmount)))
                    .ToList();
                lines.AddRange(vats.Select(vat => string.Join(";", "0041", vat.rate, Number(vat.sales), Number(vat.refunds), Number(vat.vat), Number(vat.sales - vat.refunds))));
                lines.Add(string.Join(";", "0042", "Total", Number(vats.Sum(vat => vat.sales)), Number(vats.Sum(vat => vat.refunds)),
                    Number(vats.Sum(vat => vat.vat)), Number(vats.Sum(vat => vat.sales - vat.refunds))));
                lines.Add("0060;Sales receipts;" + receipts.Count(entry => !entry.posEvent.IsRefund));
                lines.Add("0061;Refund receipts;" + receipts.Count(entry => entry.posEvent.IsRefund));
                if (isZ)
                {
                    zNumber++;
                    journal.Clear();
                }
                lines.Insert(0, string.Join(";", "0000", 1, lines.Count + 1, now.ToString("d", culture), now.ToString("d", culture), now.ToString("T", culture)));
                return string.Join("\r\n", lines);
            }
        }

        private static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", string.Empty);
        }
    }

    /// <summary>The connection of one POS (by its serial) to the FDM.</summary>
    public sealed class FdmClient
    {
        public FdmClient(string posSerial, string fdmKey, string passPhrase, IDictionary<string, decimal> vatRates, string companyName, string companyVatNumber)
        {
            PosSerial = posSerial;
            FdmKey = fdmKey;
            PassPhrase = passPhrase;
            VatRates = new Dictionary<string, decimal>(vatRates, StringComparer.InvariantCultureIgnoreCase);
            CompanyName = companyName;
            CompanyVatNumber = companyVatNumber;
        }

        public string PosSerial { get; }
        public string FdmKey { get; }
        public string PassPhrase { get; }
        public IReadOnlyDictionary<string, decimal> VatRates { get; }
        public string CompanyName { get; }
        public string CompanyVatNumber { get; }

        public LocalSignResult Sign(PosEvent posEvent) => FdmDevice.Instance.Sign(posEvent, this);
        public void RegisterDrawerEvent(DrawerInOutEvent drawerEvent) => FdmDevice.Instance.Record(drawerEvent);
        public void RegisterClockEvent(ClockOnOffEvent clockEvent) => FdmDevice.Instance.Record(clockEvent);
        public string GetXReport(CultureInfo culture) => FdmDevice.Instance.Report(false, this, culture);
        public string GetZReport(CultureInfo culture) => FdmDevice.Instance.Report(true, this, culture);
    }
}
