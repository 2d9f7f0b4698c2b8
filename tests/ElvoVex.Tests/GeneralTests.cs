using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Windows.Storage;
using Xunit;

namespace ElvoVex.Tests
{
    public class GeneralTests
    {
        [Fact]
        public async Task LogAppendsADatedLineToTheServicesLog()
        {
            string message = "log test " + Guid.NewGuid();

            await ServicesLogHelper.Log(message);

            string log = File.ReadAllText(Path.Combine(ApplicationData.Current.LocalFolder.Path, "services-log.txt"));
            Assert.Matches(@"\[\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\] " + Regex.Escape(message), log);
        }

        [Fact]
        public void SmartInkIsDetectedThenClosed()
        {
            // A process whose name is SMARTInk: a copy of sleep under that name.
            string folder = Path.Combine(Path.GetTempPath(), "smartink-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string smartInk = Path.Combine(folder, "SMARTInk");
            File.Copy("/bin/sleep", smartInk);
            Process process = TestSupport.Start(smartInk, "60");
            try
            {
                Assert.Equal("TRUE", ServicesGeneralHelper.AreSmartProcessesRunning().ToString().ToUpper());
                Assert.Equal("TRUE", ServicesGeneralHelper.KillSmartProcesses().ToString().ToUpper());
                Assert.True(process.HasExited);
                Assert.Equal("FALSE", ServicesGeneralHelper.AreSmartProcessesRunning().ToString().ToUpper());
            }
            finally
            {
                TestSupport.Stop(process);
                Directory.Delete(folder, true);
            }
        }
    }
}
