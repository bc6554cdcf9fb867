using System;
using System.IO;
using System.Text.RegularExpressions;
using Brarovo.Front.Api.Host;
using Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The example host's front, two terminals, in a run directory of its own.</summary>
    public sealed class Front : IDisposable
    {
        public Front(bool startDevice = true, string runDirectory = null)
        {
            RunDirectory = runDirectory ?? Path.Combine(Path.GetTempPath(), "boitenoire-tests", Guid.NewGuid().ToString("N"));
            Host = new ExampleHost(RunDirectory, false, startDevice);
        }

        public string RunDirectory { get; }
        public ExampleHost Host { get; }
        public Restaurant Restaurant => Host.Restaurant;

        /// <summary>
        /// Runs the commands and returns what the terminals printed and logged since the last call, each run of
        /// spaces made one.
        /// </summary>
        public string Do(params string[] commands)
        {
            foreach (var command in commands)
                Host.Execute(command);
            return Regex.Replace(string.Join("\n", Restaurant.TakeOutput()), " +", " ");
        }

        /// <summary>Evaluates in the main terminal's domain, where the device and its storage live.</summary>
        public T OnMain<T>(Func<T> function) => Restaurant.Main.Execute(function);

        public void Dispose() => Host.Dispose();
    }
}
