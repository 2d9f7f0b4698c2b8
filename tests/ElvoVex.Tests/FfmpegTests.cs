using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace ElvoVex.Tests
{
    // FFMPEG live streaming with ffmpeg.exe (stubs/ffmpeg: test sources for the DirectShow devices)
    // in the program's folder and taskkill (stubs/taskkill) on PATH; the stream URL is a file.
    public class FfmpegTests : IDisposable
    {
        private readonly string oldPath = Environment.GetEnvironmentVariable("PATH");
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ffmpeg-" + Guid.NewGuid().ToString("N"));

        public FfmpegTests()
        {
            Directory.CreateDirectory(folder);
            File.Copy(TestSupport.Stub("ffmpeg", "ffmpeg.exe"), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg.exe"), true);
            Environment.SetEnvironmentVariable("PATH", TestSupport.Stub("taskkill") + ":" + oldPath);
        }

        public void Dispose()
        {
            FfmpegHelper.StopLive();
            Thread.Sleep(500);
            Environment.SetEnvironmentVariable("PATH", oldPath);
            Directory.Delete(folder, true);
        }

        // Waits until the stream file holds some FLV, then returns its video size (ffprobe).
        private static string StreamedSize(string file)
        {
            for (int i = 0; i < 200 && (!File.Exists(file) || new FileInfo(file).Length < 50000); i++)
                Thread.Sleep(100);
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var header = new byte[3];
                stream.Read(header, 0, 3);
                Assert.Equal("FLV", Encoding.ASCII.GetString(header));
            }
            var probe = Process.Start(new ProcessStartInfo("ffprobe", $"-v quiet -select_streams v -show_entries stream=width,height -of csv=p=0:s=x \"{file}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            string size = probe.StandardOutput.ReadToEnd().Trim();
            probe.WaitForExit();
            return size;
        }

        [Fact]
        public void LiveStreamStartsThenStops()
        {
            string url = Path.Combine(folder, "live.flv");

            string args = FfmpegHelper.StartLive(url, "Microphone (USB Audio)", "HD \"Pro\" Webcam");

            Assert.StartsWith(" -y -f dshow -rtbufsize 2048M -thread_queue_size 1024 -i video=\"HD \\\"Pro\\\" Webcam\" -f dshow", args);
            Assert.Contains(" -i audio=\"Microphone (USB Audio)\" ", args);
            Assert.EndsWith(" -f flv " + url, args);
            Assert.Equal("1920x1080", StreamedSize(url));
            Assert.True(FfmpegHelper.IsLive());

            FfmpegHelper.StopLive();
            for (int i = 0; i < 100 && FfmpegHelper.IsLive(); i++)
                Thread.Sleep(100);
            Assert.False(FfmpegHelper.IsLive());
        }

        [Fact]
        public void DeviceAndServerRulesApply()
        {
            string url = Path.Combine(folder, "facebook.flv");

            Assert.Equal("", FfmpegHelper.StartLive(url, "", "HD Webcam"));
            Assert.Equal("", FfmpegHelper.StartLive(url, "Microphone", ""));
            Assert.False(FfmpegHelper.IsLive());
            Assert.False(File.Exists(url));

            // Without ffmpeg.exe in the program's folder no stream starts, and the result says so.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg.exe");
            File.Delete(exe);
            try
            {
                Assert.Equal("", FfmpegHelper.StartLive(url, "Microphone", "HD Webcam"));
                Assert.False(FfmpegHelper.IsLive());
            }
            finally
            {
                File.Copy(TestSupport.Stub("ffmpeg", "ffmpeg.exe"), exe, true);
            }

            Assert.Contains(" -s 1280x720 ", FfmpegHelper.StartLive(url, "Microphone", "HD Webcam"));
            Assert.Equal("1280x720", StreamedSize(url));
        }
    }
}
