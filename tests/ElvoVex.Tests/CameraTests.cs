using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using CameraControlLib;
using ElvoVex.Camera;
using Newtonsoft.Json.Linq;
using Windows.Foundation.Collections;
using Xunit;

namespace ElvoVex.Tests
{
    public class CameraTests
    {
        /// <summary>The VISCA camera stand-in (stubs/ViscaCamera/visca_camera.py) and what it received.</summary>
        private sealed class CameraStandIn : IDisposable
        {
            private readonly string dir = Path.Combine(Path.GetTempPath(), "elvovex-camera-" + Guid.NewGuid().ToString("N"));
            private readonly string log;
            private readonly Process process;

            public CameraStandIn(string mode, int udpPort = 0)
            {
                Directory.CreateDirectory(dir);
                log = Path.Combine(dir, "received.txt");
                Link = Path.Combine(dir, "ttyVISCA");
                string where = mode == "udp" ? udpPort.ToString() : Link;
                process = TestSupport.Start("python3", $"\"{TestSupport.Stub("ViscaCamera", "visca_camera.py")}\" {mode} \"{where}\" \"{log}\"");
                var deadline = DateTime.UtcNow.AddSeconds(20);
                while (!File.Exists(log) && DateTime.UtcNow < deadline)
                    Thread.Sleep(50);
                Assert.True(File.Exists(log), "VISCA camera stand-in did not start");
            }

            public string Link { get; }

            public string[] Received => File.ReadAllLines(log);

            /// <summary>Waits until the camera has received these commands, in this order, after the first `from`.</summary>
            public void WaitFor(int from, params string[] commands)
            {
                var deadline = DateTime.UtcNow.AddSeconds(5);
                while (true)
                {
                    var received = Received.Skip(from).ToArray();
                    int next = 0;
                    foreach (var line in received)
                        if (next < commands.Length && line == commands[next])
                            next++;
                    if (next == commands.Length)
                        return;
                    if (DateTime.UtcNow > deadline)
                        Assert.Fail("camera did not receive " + string.Join(" | ", commands) + "; it got: " + string.Join(" | ", received));
                    Thread.Sleep(50);
                }
            }

            public void Dispose()
            {
                TestSupport.Stop(process);
                try { Directory.Delete(dir, true); } catch (IOException) { }
            }
        }

        /// <summary>
        /// One thread running posted work one item at a time, as the window's dispatcher does: the VISCA
        /// port's and cameras' BackgroundWorkers post their completions here, so they never race.
        /// </summary>
        private sealed class DispatcherThread : SynchronizationContext, IDisposable
        {
            private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

            public DispatcherThread()
            {
                new Thread(() =>
                {
                    SetSynchronizationContext(this);
                    foreach (var action in work.GetConsumingEnumerable())
                        action();
                }) { IsBackground = true }.Start();
            }

            public override void Post(SendOrPostCallback callback, object state)
            {
                try { work.Add(() => callback(state)); } catch (InvalidOperationException) { } // stopped: dropped
            }

            public T Invoke<T>(Func<T> function)
            {
                var done = new TaskCompletionSource<T>();
                work.Add(() => { try { done.SetResult(function()); } catch (Exception e) { done.SetException(e); } });
                return done.Task.GetAwaiter().GetResult();
            }

            public void Dispose() => work.CompleteAdding();
        }

        [DllImport("__Internal")]
        private static extern void mono_dllmap_insert(IntPtr assembly, string dll, string func, string tdll, string tfunc);

        private static bool ptyModemLinesMapped;

        /// <summary>
        /// A pty has no DTR/RTS lines, and Mono's SerialPort fails to open one when it sets them: its
        /// set_signal is mapped to the stand-in for those lines (stubs/ViscaCamera/pty_modem_lines.c).
        /// </summary>
        private static void MapPtyModemLines()
        {
            if (ptyModemLinesMapped)
                return;
            string library = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pty_modem_lines.so");
            var gcc = Process.Start(new ProcessStartInfo("gcc", $"-shared -fPIC -o \"{library}\" \"{TestSupport.Stub("ViscaCamera", "pty_modem_lines.c")}\"") { UseShellExecute = false });
            gcc.WaitForExit();
            Assert.Equal(0, gcc.ExitCode);
            // the later entry is looked at first: MonoPosixHelper stays itself but for set_signal
            mono_dllmap_insert(IntPtr.Zero, "MonoPosixHelper", "set_signal", library, "set_signal");
            mono_dllmap_insert(IntPtr.Zero, "MonoPosixHelper", null, "libMonoPosixHelper.so", null);
            ptyModemLinesMapped = true;
        }

        private static ValueSet Message(string service, string cmd, string value, string cameraId = null)
        {
            var message = new ValueSet { ["SERVICE"] = service, ["CMD"] = cmd, ["VALUE"] = value };
            if (cameraId != null)
                message["CAMERA_ID"] = cameraId;
            return message;
        }

        private static int FreeUdpPort()
        {
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)udp.Client.LocalEndPoint).Port;
        }

        [Fact]
        public async Task CameraIpCommandsReachTheCameraAsViscaOverIp()
        {
            int port = FreeUdpPort();
            using (var camera = new CameraStandIn("udp", port))
            using (var manager = new ViscaCameraIPManager())
            {
                Assert.Equal("CAMERA_INIT_OK", await manager.AddCameraAsync("CAM7", "127.0.0.1", port));
                camera.WaitFor(0, "01"); // the sequence reset (control command)

                var jobs = new (string Cmd, string Value, string[] Bytes)[]
                {
                    ("MOVE", "up", new[] { "81 01 06 01 07 07 03 01 FF" }),
                    ("MOVE", "downright", new[] { "81 01 06 01 07 07 02 02 FF" }),
                    ("MOVE", "stop", new[] { "81 01 06 01 00 00 03 03 FF" }),
                    ("ZOOM", "zoomin", new[] { "81 01 04 07 02 FF", "81 01 04 07 00 FF" }),
                    ("FOCUS", "near", new[] { "81 01 04 08 03 FF", "81 01 04 08 00 FF" }),
                    ("SAVE_PRESET", "3", new[] { "81 01 04 3F 01 03 FF" }),
                    ("RECALL_PRESET", "3", new[] { "81 01 04 3F 02 03 FF" }),
                };
                foreach (var job in jobs)
                {
                    int from = camera.Received.Length;
                    Assert.Equal("OK", await manager.ExecuteAppServicesMessage(Message("CAMERA_IP", job.Cmd, job.Value, "CAM7")));
                    camera.WaitFor(from, job.Bytes);
                }

                int count = camera.Received.Length;
                await manager.ExecuteAppServicesMessage(Message("CAMERA_IP", "MOVE", "left", "CAM8"));
                await manager.ExecuteAppServicesMessage(Message("CAMERA_IP", "RECALL_PRESET", "1", "CAM8"));
                Thread.Sleep(500);
                Assert.Equal(count, camera.Received.Length);

                // ids without digits, or with more digits than a port takes, each get a local port of their own
                foreach (var id in new[] { "FRONT", "BACK", "CAM123456" })
                {
                    Assert.Equal("CAMERA_INIT_OK", await manager.AddCameraAsync(id, "127.0.0.1", port));
                    int from = camera.Received.Length;
                    Assert.Equal("OK", await manager.ExecuteAppServicesMessage(Message("CAMERA_IP", "MOVE", "up", id)));
                    camera.WaitFor(from, "81 01 06 01 07 07 03 01 FF");
                }
            }
        }

        [Fact]
        public void SerialCameraGetsOpenMoveAndZoomAsViscaPackets()
        {
            MapPtyModemLines();
            using (var camera = new CameraStandIn("serial"))
            using (var dispatcher = new DispatcherThread())
            {
                var cameraManager = dispatcher.Invoke(() => new CameraControler());
                Assert.Equal("No VISCA camera", dispatcher.Invoke(() => cameraManager.ExecuteAppServicesMessage(Message("CAMERA", "MOVE", "up"))));

                Assert.Equal("OK 1", dispatcher.Invoke(() => cameraManager.ExecuteAppServicesMessage(Message("CAMERA", "OPEN_PORT", camera.Link))));
                camera.WaitFor(0, "88 01 00 01 FF", "88 30 01 FF"); // interface clear, address set

                int from = camera.Received.Length;
                Assert.Equal("", dispatcher.Invoke(() => cameraManager.ExecuteAppServicesMessage(Message("CAMERA", "MOVE", "left"))));
                camera.WaitFor(from, "81 01 06 01 07 07 01 03 FF");

                from = camera.Received.Length;
                Assert.Equal("OK", dispatcher.Invoke(() => cameraManager.ExecuteAppServicesMessage(Message("CAMERA", "ZOOM", "zoomin"))));
                camera.WaitFor(from, "81 01 04 07 22 FF");
            }
        }

        [Fact]
        public void UvcCameraInitChecksRangesAndMovesByOneStep()
        {
            var device = new UVCCamera("Test UVC",
                new CameraProperty(-10, 10, 2, 0), new CameraProperty(-5, 5, 1, 0), new CameraProperty(100, 400, 10, 100));
            CameraDevices.Connect(device);
            try
            {
                var manager = new UVCCameraControler();
                Assert.Equal("camera Other UVC not found", manager.Init("Other UVC", 0, 0, 100, false));

                // MainWindow: Init(CAMERA_NAME, PAN, TILT, ZOOM, APP_NAME == "STOODEO")
                string refused = manager.Init("Test UVC", 3, 0, 50, false);
                Assert.False(refused.StartsWith("OK"), refused);
                Assert.Contains("ZOOM", refused);
                Assert.Equal(0, device.Pan.Value);
                Assert.StartsWith("OK", manager.Init("Test UVC", 3, 0, 50, true));
                Assert.Equal(100, device.Zoom.Value);

                Assert.StartsWith("OK", manager.Init("Test UVC", 4, -2, 200, false));
                var json = JObject.Parse(manager.GetCameraPropertiesJson());
                Assert.Equal(4, (int)json["PAN"]["VALUE"]);
                Assert.Equal(-2, (int)json["TILT"]["VALUE"]);
                Assert.Equal(200, (int)json["ZOOM"]["VALUE"]);
                Assert.Equal(-10, (int)json["PAN"]["MIN"]);
                Assert.Equal(400, (int)json["ZOOM"]["MAX"]);

                Assert.Equal("OK", manager.ExecuteAppServicesMessage(Message("CAMERA", "MOVE", "upleft")));
                Assert.Equal((2, -1), (device.Pan.Value, device.Tilt.Value));
                manager.ExecuteAppServicesMessage(Message("CAMERA", "MOVE", "down"));
                Assert.Equal((2, -2), (device.Pan.Value, device.Tilt.Value));
                manager.ExecuteAppServicesMessage(Message("CAMERA", "ZOOM", "zoomin"));
                Assert.Equal(210, device.Zoom.Value);
                for (int i = 0; i < 6; i++)
                    manager.ExecuteAppServicesMessage(Message("CAMERA", "MOVE", "right"));
                Assert.Equal(10, device.Pan.Value);
            }
            finally
            {
                CameraDevices.Disconnect(device);
            }
        }
    }
}
