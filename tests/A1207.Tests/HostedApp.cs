using System;
using System.IO;
using System.Linq;
using A1207.Host;
using Xunit;

// The host drives one phone per process, so tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace A1207.Tests
{
    /// <summary>
    /// The app started in the host, as the start command starts it, on a data folder of its own.
    /// </summary>
    public sealed class HostedApp : IDisposable
    {
        public HostedApp(string dataDir = null, string gauges = null)
        {
            DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "a1207-test-" + Guid.NewGuid().ToString("N"));
            Phone = new PhoneHost(DataDir, gauges);
            Phone.Start();
            Assert.DoesNotContain("crash", Phone.Output());
        }

        public PhoneHost Phone { get; }
        public string DataDir { get; }
        public string SdCard => Path.Combine(DataDir, "sdcard");

        /// <summary>Runs the command lines in turn; returns what they printed.</summary>
        public string Run(params string[] lines)
        {
            string text = string.Concat(lines.Select(Phone.Run));
            Assert.DoesNotContain("crash:", text);
            return text;
        }

        /// <summary>
        /// A save runs on a pool thread: lets frames flow until sdcard/A1207/folder holds that many
        /// files (up to 5 s) and the save has ended.
        /// </summary>
        public string[] FilesWritten(string folder, string pattern, int count)
        {
            string dir = Path.Combine(SdCard, "A1207", folder);
            for (int i = 0; i < 25 && !(Directory.Exists(dir) && Directory.GetFiles(dir, pattern).Length >= count); i++)
            {
                Run("wait 200");
            }
            Run("wait 200");
            return Directory.GetFiles(dir, pattern).Select(Path.GetFileName).OrderBy(f => f).ToArray();
        }

        public void Dispose()
        {
            if (!Phone.Quitted)
            {
                Phone.Run("quit");
            }
        }
    }
}
