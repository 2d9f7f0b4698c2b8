using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Windows.Storage;

namespace ElvoVex
{
    internal static class ServicePythonHelper
    {
        // ----------------- Python runner config -----------------
        // Default scripts folder
        private static readonly string DefaultScriptsFolder =
            Path.Combine(ApplicationData.Current.LocalFolder.Path, "python");

        // Prefer py launcher (installed on most Windows with Python 3.10)
        public static string PythonExePath { get; set; } = "py";

        private sealed class ProcResult
        {
            public bool Success { get; set; }
            public int ExitCode { get; set; }
            public string StdOut { get; set; }
            public string StdErr { get; set; }
        }

        // ----------------- Paths -----------------
        private static string ResolveScriptsFolder(string pythonFolder)
        {
            if (!string.IsNullOrWhiteSpace(pythonFolder) && Directory.Exists(pythonFolder))
                return pythonFolder;
            return DefaultScriptsFolder;
        }

        private static string ResolveGestureScript(string pythonFolder) =>
            Path.Combine(ResolveScriptsFolder(pythonFolder), "gesture_delivery.py");

        private static string ResolveAudioScript(string pythonFolder) =>
            Path.Combine(ResolveScriptsFolder(pythonFolder), "audio_delivery.py");

        private static string ResolveHandDetectionScript(string pythonFolder) =>
            Path.Combine(ResolveScriptsFolder(pythonFolder), "hand_detection.py");

        private static string ResolveCropDetectionScript(string pythonFolder) =>
            Path.Combine(ResolveScriptsFolder(pythonFolder), "crop_detection.py");

        // <id>_gesture.json (fixed name that caller reads)
        private static string GestureOut(string outputFolder, string mediaId) =>
            Path.Combine(outputFolder, mediaId + "_gesture.json");

        // <id>_audio.json (fixed name that caller reads)
        private static string AudioOut(string outputFolder, string mediaId) =>
            Path.Combine(outputFolder, mediaId + "_audio.json");

        // =========================== MEDIAPIPE CHECK ===========================
        public static async Task<bool> CheckMediapipeAsync()
        {
            string code =
                "import sys\n" +
                "try:\n" +
                "    import mediapipe\n" +
                "    sys.exit(0)\n" +
                "except Exception:\n" +
                "    sys.exit(1)\n";

            var args = "-c \"" + code + "\"";
            var pr = await RunPythonAsync(args, DefaultScriptsFolder, DefaultScriptsFolder);
            return pr.Success && pr.ExitCode == 0;
        }

        // =========================== CROP DETECTION ===========================
        public static async Task<string> DetectCropAsync(string imagePath, string pythonFolder = null, string outputFolder = null)
        {
            if (string.IsNullOrWhiteSpace(imagePath) || !File.Exists(imagePath))
                return BuildError($"Image not found: {imagePath}");

            var scriptsFolder = ResolveScriptsFolder(pythonFolder);
            var cropScript = ResolveCropDetectionScript(pythonFolder);

            if (!File.Exists(cropScript))
                return BuildError($"crop_detection.py not found in: {scriptsFolder}");

            var workDir = !string.IsNullOrWhiteSpace(outputFolder) ? outputFolder : scriptsFolder;
            if (!Directory.Exists(workDir))
                Directory.CreateDirectory(workDir);

            try
            {
                await ServicesLogHelper.LogAsync($"▶️ Crop detection started");
                await ServicesLogHelper.LogAsync($"   IMG: {imagePath}");
                await ServicesLogHelper.LogAsync($"   PY_SCRIPTS: {scriptsFolder}");
                await ServicesLogHelper.LogAsync($"   WORKDIR: {workDir}");

                var pr = await DetectCropInternalAsync(imagePath, cropScript, scriptsFolder, workDir);
                if (!pr.Success)
                    return BuildError("Crop detection failed.", pr);

                var json = ExtractJsonObject(pr.StdOut);
                if (json == null)
                    return BuildError("Crop detection did not return valid JSON.", pr);

                // ensure "ok": true is present
                if (json["ok"] == null) json["ok"] = true;

                return json.ToString(Newtonsoft.Json.Formatting.None);
            }
            catch (Exception ex)
            {
                await ServicesLogHelper.LogAsync($"❌ DetectCropAsync exception: {ex.Message}");
                return BuildError($"Exception: {ex.Message}");
            }
        }

        // =========================== GESTURE PIPELINE ===========================
        public static async Task<string> AnalyzeGestureAsync(
            string mp4Path,
            string outputFolder,
            string mediaId,
            int sampleFps = 5)
        {
            if (string.IsNullOrWhiteSpace(outputFolder))
            {
                await ServicesLogHelper.LogAsync("Output folder is missing.");
                return BuildError("Output folder is missing.");
            }

            if (!Directory.Exists(outputFolder))
                Directory.CreateDirectory(outputFolder);

            if (string.IsNullOrWhiteSpace(mp4Path) || !File.Exists(mp4Path))
            {
                await ServicesLogHelper.LogAsync($"MP4 file not found: {mp4Path}");
                return BuildError($"MP4 file not found: {mp4Path}");
            }

            if (string.IsNullOrWhiteSpace(mediaId))
                mediaId = Path.GetFileNameWithoutExtension(mp4Path);

            var scriptsFolder = ResolveScriptsFolder(outputFolder);
            var gestureScript = ResolveGestureScript(outputFolder);

            if (!File.Exists(gestureScript))
            {
                await ServicesLogHelper.LogAsync($"gesture_delivery.py not found in: {scriptsFolder}");
                return BuildError($"gesture_delivery.py not found in: {scriptsFolder}");
            }

            var outJson = GestureOut(outputFolder, mediaId);
            SafeDelete(outJson);

            try
            {
                await ServicesLogHelper.LogAsync($"▶️ Gesture analysis started (mediaId={mediaId})");
                await ServicesLogHelper.LogAsync($"   MP4: {mp4Path}");
                await ServicesLogHelper.LogAsync($"   OUT: {outJson}");
                await ServicesLogHelper.LogAsync($"   PY_SCRIPTS: {scriptsFolder}");

                var analysis = await AnalyzeGestureToFileAsync(mp4Path, outJson, sampleFps, gestureScript, scriptsFolder);
                if (!analysis.Success)
                    return BuildError("Gesture analysis failed.", analysis);

                if (!File.Exists(outJson))
                    return BuildError($"Gesture JSON not produced: {outJson}");

                var gestureJson = await ReadJsonFileAsync(outJson);

                var output = new JObject
                {
                    ["ok"] = true,
                    ["mediaId"] = mediaId,
                    ["gesture"] = gestureJson,
                    ["file"] = outJson
                };

                return output.ToString(Newtonsoft.Json.Formatting.None);
            }
            catch (Exception ex)
            {
                await ServicesLogHelper.LogAsync($"❌ AnalyzeGestureAsync exception: {ex.Message}");
                return BuildError($"Exception: {ex.Message}");
            }
        }

        // =========================== AUDIO PIPELINE ===========================
        public static async Task<string> AnalyzeAudioAsync(
            string wavPath,
            string outputFolder,
            string mediaId)
        {
            if (string.IsNullOrWhiteSpace(outputFolder))
                return BuildError("Output folder is missing.");

            if (!Directory.Exists(outputFolder))
                Directory.CreateDirectory(outputFolder);

            if (string.IsNullOrWhiteSpace(wavPath) || !File.Exists(wavPath))
                return BuildError($"WAV file not found: {wavPath}");

            if (string.IsNullOrWhiteSpace(mediaId))
                mediaId = Path.GetFileNameWithoutExtension(wavPath);

            var scriptsFolder = ResolveScriptsFolder(outputFolder);
            var audioScript = ResolveAudioScript(outputFolder);

            if (!File.Exists(audioScript))
                return BuildError($"audio_delivery.py not found in: {scriptsFolder}");

            var outJson = AudioOut(outputFolder, mediaId);
            SafeDelete(outJson);

            try
            {
                await ServicesLogHelper.LogAsync($"▶️ Audio analysis started (mediaId={mediaId})");
                await ServicesLogHelper.LogAsync($"   WAV: {wavPath}");
                await ServicesLogHelper.LogAsync($"   OUT: {outJson}");
                await ServicesLogHelper.LogAsync($"   PY_SCRIPTS: {scriptsFolder}");

                var analysis = await AnalyzeAudioToFileAsync(wavPath, outJson, audioScript, scriptsFolder);
                if (!analysis.Success)
                    return BuildError("Audio analysis failed.", analysis);

                if (!File.Exists(outJson))
                    return BuildError($"Audio JSON not produced: {outJson}");

                var audioJson = await ReadJsonFileAsync(outJson);

                var output = new JObject
                {
                    ["ok"] = true,
                    ["mediaId"] = mediaId,
                    ["audio"] = audioJson,
                    ["file"] = outJson
                };

                return output.ToString(Newtonsoft.Json.Formatting.None);
            }
            catch (Exception ex)
            {
                await ServicesLogHelper.LogAsync($"❌ AnalyzeAudioAsync exception: {ex.Message}");
                return BuildError($"Exception: {ex.Message}");
            }
        }

        // =================== gesture_delivery: outputs ONE JSON FILE ===================
        private static async Task<ProcResult> AnalyzeGestureToFileAsync(
            string mp4Path,
            string outJson,
            int sampleFps,
            string gestureScriptPath,
            string scriptsFolder)
        {
            var args =
                $"\"{gestureScriptPath}\" --mp4 \"{mp4Path}\" --out \"{outJson}\" --sample_fps {sampleFps}";

            // workingDirectory = output folder (so MP4 relative path works too)
            return await RunPythonAsync(args,
                workingDirectory: Path.GetDirectoryName(outJson),
                scriptsFolder: scriptsFolder);
        }

        // =================== audio_delivery: outputs ONE JSON FILE ===================
        private static async Task<ProcResult> AnalyzeAudioToFileAsync(
            string wavPath,
            string outJson,
            string audioScriptPath,
            string scriptsFolder)
        {
            var args =
                $"\"{audioScriptPath}\" --wav \"{wavPath}\" --out \"{outJson}\"";

            return await RunPythonAsync(args,
                workingDirectory: Path.GetDirectoryName(outJson),
                scriptsFolder: scriptsFolder);
        }

        private static async Task<ProcResult> DetectCropInternalAsync(
            string imagePath,
            string cropScriptPath,
            string scriptsFolder,
            string workingDirectory)
        {
            var baseName = Path.GetFileNameWithoutExtension(imagePath);
            var outDebugPath = Path.Combine(workingDirectory, $"{baseName}_debug.png");

            var args = $"\"{cropScriptPath}\" \"{imagePath}\" --out \"{outDebugPath}\"";

            return await RunPythonAsync(args,
                workingDirectory: workingDirectory,
                scriptsFolder: scriptsFolder);
        }

        private static async Task<ProcResult> RunPythonAsync(string args, string workingDirectory, string scriptsFolder)
        {
            var psi = new ProcessStartInfo
            {
                FileName = PythonExePath,
                Arguments = "-3.10 " + args,
                WorkingDirectory = string.IsNullOrWhiteSpace(workingDirectory) ? scriptsFolder : workingDirectory,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8
            };

            await ServicesLogHelper.LogAsync($"▶️ Python: {psi.FileName} {psi.Arguments}");

            using (var p = new Process { StartInfo = psi })
            {
                p.Start();

                var stdoutTask = p.StandardOutput.ReadToEndAsync();
                var stderrTask = p.StandardError.ReadToEndAsync();

                var stdout = await stdoutTask;
                var stderr = await stderrTask;

                p.WaitForExit();

                if (!string.IsNullOrWhiteSpace(stderr))
                    await ServicesLogHelper.LogAsync($"Python stderr: {Trunc(stderr, 1200)}");

                return new ProcResult
                {
                    Success = p.ExitCode == 0,
                    ExitCode = p.ExitCode,
                    StdOut = stdout ?? "",
                    StdErr = stderr ?? ""
                };
            }
        }

        private static async Task<JObject> ReadJsonFileAsync(string path)
        {
            try
            {
                using (var reader = new StreamReader(path, Encoding.UTF8))
                {
                    var text = await reader.ReadToEndAsync();
                    return JObject.Parse(text);
                }
            }
            catch
            {
                return new JObject();
            }
        }

        private static string BuildError(string message, ProcResult pr = null)
        {
            var o = new JObject
            {
                ["ok"] = false,
                ["error"] = message ?? "error"
            };

            if (pr != null)
            {
                o["exitCode"] = pr.ExitCode;
                o["stdout"] = pr.StdOut ?? "";
                o["stderr"] = pr.StdErr ?? "";
            }

            return o.ToString(Newtonsoft.Json.Formatting.None);
        }

        private static void SafeDelete(string path)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                    File.Delete(path);
            }
            catch { }
        }

        private static string Trunc(string s, int max)
        {
            if (string.IsNullOrEmpty(s)) return "";
            return s.Length <= max ? s : (s.Substring(0, max) + "...");
        }

        private static JObject ExtractJsonObject(string stdout)
        {
            if (string.IsNullOrWhiteSpace(stdout))
                return null;

            int first = stdout.IndexOf('{');
            int last = stdout.LastIndexOf('}');

            if (first < 0 || last <= first)
                return null;

            string candidate = stdout.Substring(first, last - first + 1);

            try
            {
                return JObject.Parse(candidate);
            }
            catch
            {
                // fallback: search smaller nested object
                for (int start = first; start >= 0 && start < stdout.Length; start = stdout.IndexOf('{', start + 1))
                {
                    if (start < 0) break;
                    for (int end = stdout.LastIndexOf('}'); end > start; end = stdout.LastIndexOf('}', end - 1))
                    {
                        if (end <= start) break;
                        string sub = stdout.Substring(start, end - start + 1);
                        try
                        {
                            return JObject.Parse(sub);
                        }
                        catch { continue; }
                    }
                }
            }

            return null;
        }

        public static async Task<bool> DetectStartGestureAsync(string imagePath, string pythonFolder = null)
        {
            if (string.IsNullOrWhiteSpace(imagePath) || !File.Exists(imagePath))
            {
                await ServicesLogHelper.LogAsync($"Detection image not found: {imagePath}");
                return false;
            }

            var scriptsFolder = ResolveScriptsFolder(pythonFolder);
            var handScript = ResolveHandDetectionScript(pythonFolder);

            if (!File.Exists(handScript))
            {
                await ServicesLogHelper.LogAsync($"hand_detection.py not found in: {scriptsFolder}");
                return false;
            }

            try
            {
                var args = $"\"{handScript}\" \"{imagePath}\"";
                await ServicesLogHelper.LogAsync($"hand_detection.py args: {args}");

                var pr = await RunPythonAsync(args, scriptsFolder, scriptsFolder);
                await ServicesLogHelper.LogAsync($"hand_detection.py result: {pr.StdOut}");

                return pr.Success && pr.StdOut.Contains("GESTURE_START");
            }
            catch (Exception ex)
            {
                await ServicesLogHelper.LogAsync($"❌ DetectStartGestureAsync exception: {ex.Message}");
                return false;
            }
        }
    }
}
