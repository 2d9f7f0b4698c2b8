using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using Amazon.S3;
using Xunit;

namespace ElvoVex.Tests
{
    /// <summary>SERVICE=PANOPTO against the platform stand-in, with moto_server as the file storage.</summary>
    public class PanoptoTests : IDisposable
    {
        private const string Folder = "9b0f2a7e-1c3d-4e5f-8a9b-0c1d2e3f4a5b";
        private readonly int s3Port = TestSupport.FreeTcpPort();
        private readonly int port = TestSupport.FreeTcpPort();
        private readonly Process moto;
        private readonly Process platform;
        private readonly string file = Path.GetTempFileName();

        public PanoptoTests()
        {
            moto = TestSupport.Start("moto_server", $"-H 127.0.0.1 -p {s3Port}");
            platform = TestSupport.Start("python3", $"\"{TestSupport.Stub("PanoptoServer", "panopto_server.py")}\" --port {port} --s3 http://127.0.0.1:{s3Port} --user lecturer --password secret");
            TestSupport.WaitForTcpPort(s3Port);
            TestSupport.WaitForTcpPort(port);
        }

        public void Dispose()
        {
            TestSupport.Stop(platform);
            TestSupport.Stop(moto);
            File.Delete(file);
        }

        [Fact]
        public void LoginThenUploadSendsTheFileInPartsAndFinishes()
        {
            // One manager for every message, as ExecutePanoptoMessage keeps it.
            var manager = new PanoptoManager("");
            string server = "http://127.0.0.1:" + port;

            // LOGIN, the first message, has no server of its own and goes to the PanoptoServer setting.
            Properties.Settings.Default["PanoptoServer"] = server;
            Assert.Throws<WebException>(() => manager.logOn("lecturer", "wrong"));
            string cookie = manager.logOn("lecturer", "secret");
            Assert.False(string.IsNullOrEmpty(cookie));
            Assert.Equal("Empty file path", manager.uploadFile(server, "", "Lecture", Folder, ""));

            // Two full 5 MB parts and a short last one.
            byte[] bytes = new byte[5242880 * 2 + 1000];
            new Random(7).NextBytes(bytes);
            File.WriteAllBytes(file, bytes);

            manager.setAuthCookie(cookie);
            Assert.Equal("Finishing Upload...", manager.uploadFile(server, file, "Lecture", Folder, ""));
            Assert.True(manager.isUploadCompleted());

            var config = new AmazonS3Config { ServiceURL = "http://127.0.0.1:" + s3Port, ForcePathStyle = true, AuthenticationRegion = "us-east-1" };
            using (var s3 = new AmazonS3Client("foo", "bar", config))
            {
                var stored = Assert.Single(s3.ListObjectsV2(new Amazon.S3.Model.ListObjectsV2Request { BucketName = "panopto-uploads" }).S3Objects);
                Assert.EndsWith("/" + Path.GetFileName(file), stored.Key);
                Assert.EndsWith("-3\"", stored.ETag); // a multipart object of three parts
                using (var response = s3.GetObject("panopto-uploads", stored.Key))
                using (var content = new MemoryStream())
                {
                    response.ResponseStream.CopyTo(content);
                    Assert.Equal(bytes, content.ToArray());
                }
            }

            // A cookie the platform never handed out fails at the first step and clears the flag.
            manager.setAuthCookie("wrong");
            string failed = manager.uploadFile(server, file, "Lecture", Folder, "");
            Assert.StartsWith("Creating Session... - " + Folder + " - Lecture - ", failed);
            Assert.Contains("401", failed);
            Assert.False(manager.isUploadCompleted());
        }
    }
}
