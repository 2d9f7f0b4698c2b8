/*
 * Keeps a set of ViscaCameraIP instances keyed by a caller-chosen id and turns app-service
 * messages into camera commands. AddCameraAsync connects and initializes a camera and stores it
 * only on success. ExecuteAppServicesMessage reads CMD, CAMERA_ID and VALUE from a ValueSet and
 * starts the matching private helper on the thread pool without waiting for it. Each helper looks
 * the camera up by id, sends one command or a timed start-then-stop pulse, and logs the result or
 * the error instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation.Collections;

namespace ElvoVex
{
    public class ViscaCameraIPManager : IDisposable
    {
        /// <summary>
        /// Holds only cameras whose connect and initialize steps finished; ids are compared
        /// case-sensitively by the default string comparer.
        /// </summary>
        private readonly Dictionary<string, ViscaCameraIP> _cameras = new();
        
        /// <summary>
        /// Returns "CAMERA_INIT_OK" on success, and an empty string when the id is already present
        /// or when any step throws.
        /// </summary>
        public async Task<string> AddCameraAsync(string id, string ip, int port = 52381, bool useTcp = false)
        {
            ViscaCameraIP cam = null;
            try
            {
                if (_cameras.ContainsKey(id)) return "";


                int cameraNumber = 0;
                // All digits in the id are concatenated and parsed, e.g. "cam12" gives 12 and
                // "c1a2" also gives 12; an id with no digits, or with too many to fit an int,
                // leaves 0.
                int.TryParse(new string(id.Where(char.IsDigit).ToArray()), out cameraNumber);
                // The upper bound of 5535 keeps 60000 + n within 65535, e.g. id "cam3" binds local
                // port 60003; ids with the same digits map to the same port.
                int localPort = cameraNumber > 0 && cameraNumber <= 5535 ? 60000 + cameraNumber : 0; // else any free local port
                cam = new ViscaCameraIP(ip, port, useTcp, localPort);

                // Every received packet is logged in hex together with the camera id.
                cam.OnResponse += (data =>  ServicesLogHelper.Log($"[{id}] RX: {ViscaCameraIP.ToHex(data)}"));
                await cam.ConnectAsync();
                await Task.Delay(200);
                // The camera is stored only after the clear packet is sent, so a failure at any
                // earlier step leaves the dictionary unchanged.
                await cam.InitializeAsync();

                _cameras[id] = cam;
                await ServicesLogHelper.Log($"Camera '{id}' connected ({ip}:{port}) / local-port:{localPort}");
                return "CAMERA_INIT_OK";

            }
            catch (Exception ex)
            {
                // The partly connected camera is disposed so its socket and listener do not
                // outlive the failed attempt.
                cam?.Dispose();
                await ServicesLogHelper.Log($"Camera '{id}' connection error: " + ex.Message);
            }
            return "";
        }

        /// <summary>
        /// Same flow as AddCameraAsync, but it always uses a system-chosen local port and waits 300
        /// ms before initializing.
        /// </summary>
        public async Task<string> AddCameraAsyncOld2(string id, string ip, int port = 52381, bool useTcp = false)
        {
            try
            {
                if (_cameras.ContainsKey(id)) return "";

                var cam = new ViscaCameraIP(ip, port, useTcp, 0);

                cam.OnResponse += (data => ServicesLogHelper.Log($"[{id}] RX: {ViscaCameraIP.ToHex(data)}"));
                await cam.ConnectAsync();
                await Task.Delay(300);
                await cam.InitializeAsync();
                _cameras[id] = cam;
                await ServicesLogHelper.Log($"Camera '{id}' connected ({ip}:{port})");
                return "CAMERA_INIT_OK";

            }
            catch (Exception ex)
            {
                await ServicesLogHelper.Log($"Camera '{id}' ip ({ip}:{port}) " + ex.Message);
            }
            return "";
        }

        /// <summary>
        /// Connects and stores the camera with no delay and no call to InitializeAsync.
        /// </summary>
        public async Task<string> AddCameraAsyncOld(string id, string ip, int port = 52381, bool useTcp = false)
        {
            try
            {
                if (_cameras.ContainsKey(id)) return "";

                var cam = new ViscaCameraIP(ip, port, useTcp, 0);

                cam.OnResponse += (data => ServicesLogHelper.Log($"[{id}] RX: {ViscaCameraIP.ToHex(data)}"));
                await cam.ConnectAsync();
                _cameras[id] = cam;
                await ServicesLogHelper.Log($"Camera '{id}' connected ({ip}:{port})");
                return "CAMERA_INIT_OK";

            }
            catch (Exception ex)
            {
                await ServicesLogHelper.Log($"Camera '{id}' ip ({ip}:{port}) " + ex.Message);
            }
            return "";
        }

        /// <summary>
        /// Returns null for an unknown id; a null id makes TryGetValue throw, which is caught and
        /// also returns null.
        /// </summary>
        public ViscaCameraIP GetCamera(string id)
        {
            try
            {
                _cameras.TryGetValue(id, out var cam);
                return cam;
            }
            catch
            {
                return null;
            }
          
        }
        
        
        /// <summary>
        /// Powers the cameras on one after another; a failure on one throws out of the loop and the
        /// remaining cameras are skipped.
        /// </summary>
        public async Task PowerOnAllAsync()
        {
            foreach (var cam in _cameras.Values)
                await cam.PowerOnAsync();
        }

        /// <summary>
        /// Disposes every camera, ignoring individual failures, then empties the dictionary so the
        /// same ids can be added again.
        /// </summary>
        public void Dispose()
        {
            foreach (var cam in _cameras)
                try { cam.Value.Dispose(); } catch { }
            _cameras.Clear();
        }

        /// <summary>
        /// Returns "OK" once a command is dispatched, not when it finishes, and also for an unknown
        /// CMD, which does nothing; a missing CMD, CAMERA_ID or VALUE key makes the indexer throw,
        /// and the method then returns an empty string.
        /// </summary>
        internal Task<string> ExecuteAppServicesMessage(ValueSet message)
        {
            try
            {
                string Cmd = message["CMD"] as string;
                string CameraId = message["CAMERA_ID"] as string;
                string value = message["VALUE"] as string;
                // The log call is not awaited, so dispatch does not wait on logging.
                ServicesLogHelper.LogAsync("camera id "+ CameraId + " command " + Cmd);

                switch (Cmd)
                {
                    case "MOVE":
                        {
                            string speedData = null;
                            // Speed defaults to 7 when DATA is absent or blank; a non-numeric DATA
                            // makes int.Parse throw, so the whole message returns an empty string.
                            int speed = 7;
                            if (message.ContainsKey("DATA"))
                                speedData = message["DATA"] as string;
                            if (!string.IsNullOrWhiteSpace(speedData))
                                speed = int.Parse(speedData);
                            // Fire-and-forget: the task is not awaited, so errors surface only in
                            // MoveCameraAsync's own log, and two quick messages may reach the
                            // camera in either order.
                            Task.Run(() => MoveCameraAsync(CameraId, value, speed));
                        }
                        break;

                    case "ZOOM":
                        Task.Run(() => ZoomCameraAsync(CameraId, value));
                        break;

                    case "FOCUS":
                        Task.Run(() => SetCameraFocusAsync(CameraId, value));
                        break;

                    case "SAVE_PRESET":
                        var presetSave = message["VALUE"] as string;
                        // A value that is not a whole number from 0 to 255 is skipped without a
                        // log entry, and the method still returns "OK".
                        if (byte.TryParse(presetSave, out byte presetSaveIndex))
                        {
                            Task.Run(() => SavePresetAsync(CameraId, presetSaveIndex));
                        }
                        break;

                    case "RECALL_PRESET":
                        var presetRecall = message["VALUE"] as string;
                        if (byte.TryParse(presetRecall, out byte presetRecallIndex))
                        {
                            Task.Run(() => RecallPresetAsync(CameraId, presetRecallIndex));
                        }
                        break;

                }
                return Task.FromResult("OK");
            }
            catch
            {
                return Task.FromResult(string.Empty);
            }

  
        }

        /// <summary>
        /// Awaits each command to completion and always returns an empty string; Convert.ToByte
        /// throws for out-of-range or non-numeric preset values, and the catch turns that into the
        /// same empty result.
        /// </summary>
        internal async Task<string> ExecuteAppServicesMessageOld(ValueSet message)
        {

            try
            {
                string Cmd = message["CMD"] as string;
                string CameraId = message["CAMERA_ID"] as string;
                await ServicesLogHelper.LogAsync("camera id " + CameraId + " command " + Cmd);


                switch (Cmd)
                {
                    case "MOVE":
                        string direction = message["VALUE"] as string;
                        await MoveCameraAsync(CameraId, direction);
                        break;

                    case "ZOOM":
                        string zoomdirection = message["VALUE"] as string;
                        await ZoomCameraAsync(CameraId, zoomdirection);

                        break;

                    case "FOCUS":
                        string focus = message["VALUE"] as string;
                        await SetCameraFocusAsync(CameraId, focus);
                        break;

                    case "AUTOFOCUS":
                        var autofocus = message["VALUE"];
                        break;

                    case "SAVE_PRESET":
                        byte saveIndex = Convert.ToByte(message["VALUE"] as string);
                        if (saveIndex < 0) break;

                        await SavePresetAsync(CameraId, saveIndex);
                        break;

                    case "RECALL_PRESET":
                        byte recallIndex = Convert.ToByte(message["VALUE"] as string);
                        if (recallIndex >= 0)
                        {
                            await RecallPresetAsync(CameraId, recallIndex);
                        }
                        break;
                }
                return "";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Looks the camera up, sends the recall command and logs; unknown ids and send errors are
        /// logged rather than thrown.
        /// </summary>
        private async Task RecallPresetAsync(string cameraId, byte presetIndex)
        {
            try
            {
                var cam = GetCamera(cameraId);
                if (cam != null)
                {
                    await cam.RecallPresetAsync(presetIndex);
                    await ServicesLogHelper.LogAsync($"Recalled Preset {presetIndex} on camera {cameraId} IP {cam.Ip}");
                }
                else
                {
                    await ServicesLogHelper.LogAsync($"RecallPresetAsync: IP camera not found");
                }
            }
            catch (Exception ex)
            {
                await ServicesLogHelper.LogAsync($"RecallPresetAsync: error recalling preset " + ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as RecallPresetAsync, using the store command.
        /// </summary>
        private async Task SavePresetAsync(string cameraId, byte presetIndex)
        {
            try
            {
                var cam = GetCamera(cameraId);
                if (cam != null)
                {
                    await cam.SavePresetAsync(presetIndex);
                    await ServicesLogHelper.LogAsync($"Saved Preset {presetIndex} on camera {cameraId} IP {cam.Ip}");
                }
                else
                {
                    await ServicesLogHelper.LogAsync($"SavePresetAsync: IP camera not found");
                }
            }
            catch (Exception ex)
            {
                await ServicesLogHelper.LogAsync($"SavePresetAsync: error saving preset " + ex.Message);
            }

        }
        /// <summary>
        /// Convert.ToByte throws for a speed below 0 or above 255, and the catch logs it; stop
        /// commands are sent but not logged.
        /// </summary>
        private async Task MoveCameraAsync(string cameraId, string direction, int speed = 7)
        {
            try
            {
                var cam = GetCamera(cameraId);
                if (cam != null)
                {
                    CameraDirection camDirection = GetCameraDirectionFromTag(direction);

                    await cam.MoveAsync(camDirection, Convert.ToByte(speed));
                    if (camDirection == CameraDirection.Stop ) return;
                    await ServicesLogHelper.LogAsync($"Moved camera {cameraId} IP {cam.Ip} Direction {direction}");
                }
                else
                {
                    await ServicesLogHelper.LogAsync($"MoveCameraAsync: IP camera not found");
                }
            }
            catch (Exception e)
            {
                await ServicesLogHelper.LogAsync($"MoveCameraAsync: error moving camera " + e.Message);
            }
        }

        /// <summary>
        /// Matching is case-insensitive after trimming, e.g. " UpLeft " gives UpLeft; null, blank
        /// or unknown tags give Stop, which MoveAsync sends as a hard stop.
        /// </summary>
        public static CameraDirection GetCameraDirectionFromTag(string? tag)
        {
            if (string.IsNullOrWhiteSpace(tag))
                return CameraDirection.Stop;

            return tag.Trim().ToLowerInvariant() switch
            {
                "up" => CameraDirection.Up,
                "down" => CameraDirection.Down,
                "left" => CameraDirection.Left,
                "right" => CameraDirection.Right,
                "upleft" => CameraDirection.UpLeft,
                "upright" => CameraDirection.UpRight,
                "downleft" => CameraDirection.DownLeft,
                "downright" => CameraDirection.DownRight,
                _ => CameraDirection.Stop
            };
        }

        /// <summary>
        /// Zoom is a 500 ms pulse: start, wait, stop. The match is case-sensitive, so "ZoomIn" or
        /// any other value only sends a stop, and a null direction throws inside the try and is
        /// logged.
        /// </summary>
        private async Task ZoomCameraAsync(string cameraId, string direction)
        {
            try
            {
                var cam = GetCamera(cameraId);
                if (cam != null)
                {
                    if (direction.Equals("zoomin"))
                    {
                        await cam.ZoomAsync(ViscaCameraIP.ZoomDirection.In);
                        await Task.Delay(500);
                        await cam.ZoomAsync(ViscaCameraIP.ZoomDirection.Stop);
                    }
                    else if (direction.Equals("zoomout"))
                    {
                        await cam.ZoomAsync(ViscaCameraIP.ZoomDirection.Out);
                        await Task.Delay(500);
                        await cam.ZoomAsync(ViscaCameraIP.ZoomDirection.Stop);
                    }
                    else
                    {
                        await cam.ZoomAsync(ViscaCameraIP.ZoomDirection.Stop);
                    }
                    await ServicesLogHelper.LogAsync($"Zoomed camera {cameraId}  IP {cam.Ip} Direction {direction}");
                }
                else
                {
                    await ServicesLogHelper.LogAsync($"ZoomCameraAsync: IP camera not found");
                }
            }
            catch (Exception ex)
            {
                await ServicesLogHelper.LogAsync($"ZoomCameraAsync: error zooming camera " + ex.Message);
            }
        }

        /// <summary>
        /// Any value other than exactly "near" focuses far, including "far" and misspellings;
        /// either way focus runs for 300 ms before the stop command.
        /// </summary>
        private async Task SetCameraFocusAsync(string cameraId, string direction)
        {
            try
            {
                var cam = GetCamera(cameraId);
                if (cam != null)
                {
                    if (direction.Equals("near"))
                    {
                        await cam.FocusNearAsync();
                    }
                    else
                    {
                        await cam.FocusFarAsync();
                    }
                    await Task.Delay(300);
                    await cam.FocusStopAsync();
                    await ServicesLogHelper.LogAsync($"Set focus on camera {cameraId}  IP {cam.Ip} Direction {direction}");
                }
                else
                {
                    await ServicesLogHelper.LogAsync($"SetCameraFocusAsync: IP camera not found");
                }
            }
            catch (Exception ex)
            {
                await ServicesLogHelper.LogAsync($"SetCameraFocusAsync: error focusing camera " + ex.Message);
            }
        }

        /// <summary>
        /// Switches autofocus on or off, waits 300 ms, then logs; any exception is discarded
        /// without a log entry.
        /// </summary>
        private async Task SetCameraAutofocusAsync(string cameraId, bool autofocus)
        {
            try
            {
                var cam = GetCamera(cameraId);
                if (cam != null)
                {
                    if (autofocus)
                        await cam.FocusAutoOnAsync();
                    else
                        await cam.FocusAutoOffAsync();

                    await Task.Delay(300);
                    await ServicesLogHelper.LogAsync($"Set focus on camera {cameraId}  IP {cam.Ip} Autofocus {autofocus}");
                }
                else
                {
                    await ServicesLogHelper.LogAsync($"SetCameraAutofocusAsync: IP camera not found");
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
