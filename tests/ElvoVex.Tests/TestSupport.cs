using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// The jobs share process-wide state (the log file, ffmpeg.exe processes, static managers), so the
// test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElvoVex.Tests
{
    /// <summary>Paths and processes that tests share: the checkout, free loopback ports, stand-ins.</summary>
    internal static class TestSupport
    {
        public static readonly string RepoRoot = FindRepoRoot();

        private static string FindRepoRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "ElvoVex.sln")))
                dir = dir.Parent;
            return dir?.FullName ?? throw new InvalidOperationException("ElvoVex.sln not found above the test folder");
        }

        public static string Stub(params string[] parts)
        {
            return Path.Combine(RepoRoot, "stubs", Path.Combine(parts));
        }

        public static int FreeTcpPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Starts a stand-in process with its output drained; the caller stops it with Stop.</summary>
        public static Process Start(string fileName, string arguments)
        {
            var psi = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = RepoRoot,
            };
            var process = Process.Start(psi);
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        /// <summary>Waits until something listens on the loopback TCP port, for at most 20 seconds.</summary>
        public static void WaitForTcpPort(int port)
        {
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (true)
            {
                try
                {
                    using (var client = new TcpClient())
                    {
                        client.Connect(IPAddress.Loopback, port);
                        return;
                    }
                }
                catch (SocketException) when (DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public static void Stop(Process process)
        {
            try
            {
                if (!process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
