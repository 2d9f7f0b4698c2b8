/*
 * Runs ffmpeg as a child process for two jobs. The first captures a DirectShow camera and
 * microphone and pushes an FLV stream to a server URL. The second keeps a copy of ffmpeg.exe in
 * the app's LocalState\bin folder for other tools to use. The live process is held in a static
 * field so IsLive can report on it later, but stopping kills every ffmpeg.exe by image name.
 * EnsureFfmpegAvailableAsync returns the copied path, and AddFfmpegToPath puts that folder at the
 * front of another process's PATH.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;

namespace ElvoVex
{
    internal static class FfmpegHelper
    {
        private static System.Diagnostics.Process process;
        /// <summary>
        /// Returns the full ffmpeg argument string when a stream was started. It returns an empty
        /// string when either device name is empty or anything throws; a null device name, for
        /// example, throws on Equals and lands in the catch.
        /// </summary>
        public static string StartLive(string liveServer,string audiodevice,string videodevice)
        {
            string liveResult = "";
            try
            {
                string BaseDir = AppDomain.CurrentDomain.BaseDirectory;
                
                process = new System.Diagnostics.Process();
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.FileName = Path.Combine(BaseDir, "ffmpeg.exe");
                if (!audiodevice.Equals("") && !videodevice.Equals(""))
                {
                    // Frame size is 1920x1080 unless the server URL contains the word checked
                    // below, in which case it is 1280x720.
                    string imagesize = "-s 1920x1080";
                    if (liveServer.ToLower().Contains("facebook")) {
                        imagesize = "-s 1280x720";
                    }
                    // Quotes inside device names are escaped so each name stays one argument.
                    // Video is libx264 at 3000k, capped by maxrate, with a keyframe every 50
                    // frames and yuv420p pixels. Audio is AAC at 96k.
                    liveResult = " -y -f dshow -rtbufsize 2048M -thread_queue_size 1024 -i video=\"" + videodevice.Replace("\"", "\\\"") + "\" -f dshow -rtbufsize 1024M -thread_queue_size 512  -i audio=\"" + audiodevice.Replace("\"", "\\\"") + "\" -b:v 3000k " + imagesize + " -vf \"format=yuv420p\" -b:a 96k -vcodec libx264 -c:a aac -g 50 -maxrate 3000k -bufsize 8M -preset ultrafast -f flv " + liveServer;
                    process.StartInfo.Arguments = liveResult;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                    process.Start();
                    // Reading both redirected streams keeps their pipe buffers drained, so
                    // ffmpeg's steady log output cannot fill them and stall the encoder.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                }
            }
            catch (Exception ex)
            { //Log it or just ignore it.    
                System.Console.WriteLine(ex.Message);
                liveResult = "";
            }
            return liveResult;
        }
       
        public static void StopLive()
        {
            try
            {
                KillAllFfmpegInstances();
            }
            catch
            {
                //Log it or just ignore it.        
            }
        }


        /// <summary>
        /// Force-kills every process named ffmpeg.exe, including any started by other code. It
        /// launches taskkill without waiting, so IsLive can still report true briefly after this
        /// returns.
        /// </summary>
        public static void KillAllFfmpegInstances()
        {
            try
            {
                var proc = new System.Diagnostics.Process();
                var psi = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "taskkill",
                    Arguments = "/F /IM ffmpeg.exe",
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                proc.StartInfo = psi;
                proc.Start();
                proc.Dispose();
            }
            catch
            {
                // Log it or just ignore it
            }
        }


        /// <summary>
        /// Check if ffmpeg is live
        /// </summary>
        public static bool IsLive()
        {
            try
            {
                // A process that was created but never started, as when a device name was empty,
                // throws here, and the catch turns that into false.
                if (process != null && !process.HasExited)
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }

        }
        public static async Task<string> EnsureFfmpegAvailableAsync()
        {
            try
            {
                // Paths
                string baseDir = AppDomain.CurrentDomain.BaseDirectory;               // App folder (MSIX or classic)
                // ApplicationData.Current needs package identity; without it this throws and the
                // method returns null through the catch.
                string localBin = Path.Combine(ApplicationData.Current.LocalFolder.Path, "bin"); // LocalState\bin

                Directory.CreateDirectory(localBin);

                // Source and target
                string sourceFfmpeg = Path.Combine(baseDir, "ffmpeg.exe");
                string targetFfmpeg = Path.Combine(localBin, "ffmpeg.exe");

                // An existing copy is kept as is, so a newer ffmpeg.exe in the app folder is never
                // copied over it.
                if (!File.Exists(targetFfmpeg))
                {
                    if (File.Exists(sourceFfmpeg))
                    {
                        File.Copy(sourceFfmpeg, targetFfmpeg, true);
                        await ServicesLogHelper.LogAsync($"✅ ffmpeg copied to LocalState\\bin ({targetFfmpeg})");
                    }
                    else
                    {
                        await ServicesLogHelper.LogAsync($"❌ ffmpeg.exe not found in app folder: {sourceFfmpeg}");
                        return null;
                    }
                }

                // Final check
                if (!File.Exists(targetFfmpeg))
                {
                    await ServicesLogHelper.LogAsync($"❌ Failed to ensure ffmpeg.exe at {targetFfmpeg}");
                    return null;
                }

                // Sanity test: run ffmpeg -version
                var testPsi = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = targetFfmpeg,
                    Arguments = "-version",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using (var proc = System.Diagnostics.Process.Start(testPsi))
                {
                    // Output is read to its end before WaitForExit so a full pipe cannot block the
                    // child. The test only logs, and the path is returned whether it passes or
                    // not.
                    string stdout = await proc.StandardOutput.ReadToEndAsync();
                    proc.WaitForExit();

                    if (proc.ExitCode == 0 && stdout.Contains("ffmpeg"))
                    {
                        await ServicesLogHelper.LogAsync($"✅ ffmpeg operational");
                    }
                    else
                    {
                        await ServicesLogHelper.LogAsync($"⚠️ ffmpeg test failed. Output: {stdout}");
                    }
                }

                return targetFfmpeg;
            }
            catch (Exception ex)
            {
                await ServicesLogHelper.LogAsync($"❌ EnsureFfmpegAvailableAsync error: {ex.Message}");
                return null;
            }
        }


        /// <summary>
        /// If ffmpegPath ends in LocalState\bin\ffmpeg.exe, that bin folder becomes the first PATH
        /// entry, so a child that calls ffmpeg by name finds this copy first. Any failure leaves
        /// psi unchanged.
        /// </summary>
        public static void AddFfmpegToPath(System.Diagnostics.ProcessStartInfo psi, string ffmpegPath)
        {
            try
            {
                string ffmpegDir = Path.GetDirectoryName(ffmpegPath);
                if (!string.IsNullOrWhiteSpace(ffmpegDir))
                {
                    string currentPath = psi.EnvironmentVariables["PATH"] ?? "";
                    psi.EnvironmentVariables["PATH"] = ffmpegDir + ";" + currentPath;
                }
            }
            catch
            {
                // Ignore silently
            }
        }

    }
}
