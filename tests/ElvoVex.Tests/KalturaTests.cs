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

        private string Login(string password)
        {
            return kalturaManager.logOn("127.0.0.1:" + port, User, password, "4242", "s3cret");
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
            Assert.Contains("USER_WRONG_PASSWORD", Login("wrong"));
            Assert.Equal("SUCCESS", Login("pa55"));
        }

        // Uploads the file through the manager and waits until the server holds its bytes under an entry.
        private void Upload(string file, byte[] bytes, string title, int entries)
        {
            File.WriteAllBytes(file, bytes);
            Assert.Equal("SUCCESS", kalturaManager.uploadFile(file, title));
            WaitFor(() => Progress() != "0");
            Assert.Equal("100", Progress());
            // The token is attached to the entry by a separate request that may end later.
            WaitFor(() => Directory.GetFiles(store, "*.bin").Length >= entries);
            Thread.Sleep(500);
        }

        private byte[] EntryContent(string title)
        {
            string json = Directory.GetFiles(store, "*.json").Single(f => File.ReadAllText(f).Contains("\"name\": \"" + title + "\""));
            return File.ReadAllBytes(Path.ChangeExtension(json, ".bin"));
        }

        [Fact]
        public void UploadSendsFileToNewEntryAndReportsMissingFile()
        {
            Assert.Equal("SUCCESS", Login("pa55"));
            var first = new byte[300000];
            var second = new byte[200000];
            new Random(8).NextBytes(first);
            new Random(9).NextBytes(second);
            string file = store + "-lesson1.mp4", file2 = store + "-lesson2.mp4";
            try
            {
                Upload(file, first, "Lesson 1", 1);
                // A second upload with the same manager goes to its own new entry only.
                Upload(file2, second, "Lesson 2", 2);
                Assert.Equal(first, EntryContent("Lesson 1"));
                Assert.Equal(second, EntryContent("Lesson 2"));
            }
            finally
            {
                File.Delete(file);
                File.Delete(file2);
            }

            string error = kalturaManager.uploadFile(file, "Lesson 3");
            Assert.StartsWith(file + " error ", error);
            Assert.Equal("error:" + error, Progress());
        }

        [Fact]
        public void UploadTheServerFailsToStoreIsReportedAsError()
        {
            Assert.Equal("SUCCESS", Login("pa55"));
            string file = store + "-lesson4.mp4";
            File.WriteAllBytes(file, new byte[3000000]);
            try
            {
                // Without its store the server fails the request that completes the entry; with a
                // file of some megabytes that is the upload, which the attach request overtakes.
                Directory.Delete(store, true);
                Assert.Equal("SUCCESS", kalturaManager.uploadFile(file, "Lesson 4"));
                WaitFor(() => Progress().StartsWith("error:"));
                Assert.StartsWith("error:ERROR: Failed chunk upload: INTERNAL_SERVER_ERROR: ", Progress());
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
