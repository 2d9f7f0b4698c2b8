using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;

namespace ElvoVex.Tests
{
    /// <summary>
    /// SERVICE=KALTURA LOGIN, UPLOAD and GET_UPLOAD_PROGRESS, calling KalturaManager as
    /// MainWindow.ExecuteKalturaMessage does, against the stand-in server (stubs/KalturaServer).
    /// </summary>
    public class KalturaTests : IDisposable
    {
        private const string User = "teacher@school.test";
        private readonly int port = TestSupport.FreeTcpPort();
        private readonly string store = Path.Combine(Path.GetTempPath(), "kaltura-" + Guid.NewGuid().ToString("N"));
        private readonly Process server;
        private readonly KalturaManager kalturaManager = new KalturaManager("");

        public KalturaTests()
        {
            // Only the test accepts the stand-in server's self-signed certificate.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            server = TestSupport.Start("python3", $"\"{TestSupport.Stub("KalturaServer", "server.py")}\" --port {port} "
                + $"--partner-id 4242 --admin-secret s3cret --store \"{store}\" --user {User}:pa55");
            TestSupport.WaitForTcpPort(port);
        }

        public void Dispose()
        {
            TestSupport.Stop(server);
            ServicePointManager.ServerCertificateValidationCallback = null;
            if (Directory.Exists(store))
                Directory.Delete(store, true);
        }

        private string Login(string password, string adminSecret = "s3cret")
        {
            return kalturaManager.logOn("127.0.0.1:" + port, User, password, "4242", adminSecret);
        }

        /// <summary>MainWindow's GET_UPLOAD_PROGRESS rule.</summary>
        private string Progress()
        {
            if (!kalturaManager.GetErrorMessage().Equals(""))
                return "error:" + kalturaManager.GetErrorMessage();
            return kalturaManager.isUploadCompleted() ? "100" : "0";
        }

        private static void WaitFor(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (!condition() && DateTime.UtcNow < deadline)
                Thread.Sleep(50);
        }

        [Fact]
        public void LoginChecksPasswordAndSession()
        {
            string wrongPassword = Login("wrong");
            Assert.Contains("USER_WRONG_PASSWORD", wrongPassword);
            Assert.Contains("INVALID_KS", Login("pa55", "not-the-secret"));
            Assert.Equal("SUCCESS", Login("pa55"));
        }

        [Fact]
        public void UploadSendsFileToNewEntryAndReportsMissingFile()
        {
            Assert.Equal("SUCCESS", Login("pa55"));
            var bytes = new byte[300000];
            new Random(8).NextBytes(bytes);
            string file = store + "-lesson.mp4";
            File.WriteAllBytes(file, bytes);
            try
            {
                Assert.Equal("SUCCESS", kalturaManager.uploadFile(file, "Lesson 1"));
                WaitFor(() => Progress() != "0");
                Assert.Equal("100", Progress());

                // The token is attached to the entry by a separate request that may end later.
                WaitFor(() => Directory.GetFiles(store, "*.bin").Length > 0);
                string content = Directory.GetFiles(store, "*.bin").Single();
                Assert.Equal(bytes, File.ReadAllBytes(content));
                Assert.Contains("\"name\": \"Lesson 1\"", File.ReadAllText(Path.ChangeExtension(content, ".json")));
            }
            finally
            {
                File.Delete(file);
            }

            string error = kalturaManager.uploadFile(file, "Lesson 2");
            Assert.StartsWith(file + " error ", error);
            Assert.Equal("error:" + error, Progress());
        }
    }
}
