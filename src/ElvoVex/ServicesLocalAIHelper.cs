using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace ElvoVex
{


    internal class ServicesLocalAIHelper
    {
        /// <summary>
        /// Model used by the last Ask call; it is compared with the next model name to decide
        /// whether to stop the old one first.
        /// </summary>
        public static string LocalAIModel { get; private set; }

        /// <summary>
        /// Cached host:port text; once it is non-blank, it is returned without rereading the file.
        /// </summary>
        static string aiServerIP=null;
        /// <summary>
        /// Set only when a check gets an HTTP response; exceptions and timeouts leave it as it was.
        /// </summary>
        static bool isLocalAIDetected = false;
        static readonly string configFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VelmevexMini", "local-ai-server.txt");


        // Check if Ollama is running.
        public static async Task<bool> IsLocalAIRunningAsync()
        {
            try
            {
                // A blank address, such as one read from an empty config file, returns false
                // without sending a request.
                string aiServerIPAndPort = await GetAIServerIPAndPortAsync();
                if(string.IsNullOrWhiteSpace(aiServerIPAndPort)) return false;
                using (HttpClient client = new HttpClient())
                {
                    // The tags request gets two seconds. A success status sets the flag to true
                    // and any other status to false, while a timeout or exception leaves the flag
                    // as it was and returns that older value.
                    CancellationTokenSource timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(2));
                    isLocalAIDetected = (await client.GetAsync("http://" + aiServerIPAndPort+ "/api/tags", timeoutCts.Token)).IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
            }
            return isLocalAIDetected;
        }

        /// <summary>
        /// The config file is read once and trimmed, and should hold host:port text shaped like the
        /// default. A blank file leaves the cache blank, so the file is read again on the next
        /// call. Any read error falls back to the default.
        /// </summary>
        private static async Task<string> GetAIServerIPAndPortAsync()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(aiServerIP))
                {
                    return aiServerIP;
                }
                if (File.Exists(configFilePath))
                {
                    using (var reader = new StreamReader(configFilePath))
                    {
                        aiServerIP = (await reader.ReadToEndAsync()).Trim();
                    }
                }
                else
                {
                    aiServerIP = "127.0.0.1:11434";
                }
            }
            catch
            {
                aiServerIP = "127.0.0.1:11434";
            }
            return aiServerIP;
        }

        /// <summary>
        /// Returns the cached value without touching the file, so before the first async lookup it
        /// gives the default even if the file names another server.
        /// </summary>
        public static string GetAIServerIPAndPort()
        {
            return aiServerIP!=null? aiServerIP: "127.0.0.1:11434";
        }

        /// <summary>
        /// Any failure, including a non-success status, gives an empty list. A reply without a
        /// models array also becomes an empty list rather than null.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<OllamaModel>> GetInstalledModelsAsync()
        {
            List<OllamaModel> models = new List<OllamaModel>();
            try
            {
                string aiServerIPAndPort = await GetAIServerIPAndPortAsync();
                using (HttpClient client = new HttpClient())
                {
                    HttpResponseMessage response = await client.GetAsync("http://" + aiServerIPAndPort + "/api/tags");
                    if (response.IsSuccessStatusCode)
                    {
                        string json = await response.Content.ReadAsStringAsync();
                        OllamaTagsResponse result = Newtonsoft.Json.JsonConvert.DeserializeObject<OllamaTagsResponse>(json);
                        models = result.Models ?? new List<OllamaModel>();
                        await ServicesLogHelper.Log("Local models: " + json);
                    }
                }
            }
            catch (Exception ex)
            {
                await ServicesLogHelper.Log("Failed to get models: " + ex.Message);
            }
            return models;
        }

        /// <summary>
        /// Reads the cached flag only; it makes no request.
        /// </summary>
        internal static bool IsLocalAIRunning()
        {
            return isLocalAIDetected;
        }

        /// <summary>
        /// Returns true unconditionally.
        /// </summary>
        internal static bool IsLocalAIEnabled()
        {
            return true;
        }

        /// <summary>
        /// Returns true unconditionally.
        /// </summary>
        internal static bool HasLocalAIModel()
        {
            return true;
        }

        /// <summary>
        /// Returns the model's text, or an empty string for a blank model name. It returns a string
        /// starting with [ERROR] for an HTTP failure, a timeout after five minutes, or any other
        /// exception.
        /// </summary>
        public static async System.Threading.Tasks.Task<string> AskLocalAI(string aiPrompt, string aiFunction, string aiModel)
        {
            string aiResponse = "";
            if (string.IsNullOrWhiteSpace(aiModel))
            {
                return "";
            }
           
            await ServicesLogHelper.Log(aiModel + " = " + aiPrompt);

            // Clear AI model from last question if change in model.
            if (!string.IsNullOrWhiteSpace(LocalAIModel) && !LocalAIModel.Equals(aiModel))
            {
                // Runs while LocalAIModel still names the previous model, which is the one
                // ClearLocalAIModel stops. It does nothing unless a reachability check has
                // succeeded.
                await ServicesLocalAIHelper.ClearLocalAIModel();
                await Task.Delay(250);
            }
            LocalAIModel = aiModel;
            string aiServerIPAndPort = await GetAIServerIPAndPortAsync();

            // Every line-break style becomes one space, so a CR LF pair between a and b gives "a
            // b"; a null prompt becomes empty.
            aiPrompt = System.Text.RegularExpressions.Regex.Replace(aiPrompt ?? "", @"\r\n|\n\r|\n|\r", " ");
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromMinutes(5);

                    string url = "http://" + aiServerIPAndPort + "/api/generate";
                    // stream false asks for the whole reply in one JSON body, and format json asks
                    // the server to make the generated text itself JSON. The options cap output at
                    // 1024 tokens, set a 4096-token context and use low-temperature sampling.
                    var content = new StringContent(JsonConvert.SerializeObject(new
                    {
                        model = aiModel,
                        prompt = aiPrompt,
                        stream = false,
                        format = "json",
                        options = new
                        {
                            num_predict = 1024,
                            temperature = 0.25,
                            top_p = 0.9,
                            num_ctx = 4096
                        }
                    }), System.Text.Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await client.PostAsync(url, content);

                    if (response.IsSuccessStatusCode)
                    {
                        string s = await response.Content.ReadAsStringAsync();
                        // Text after the last closing brace is cut off before parsing, so a body
                        // ending in a brace and a newline loses the newline. A body with no brace,
                        // or whose only brace is at index 0, is parsed unchanged.
                        int i = s.LastIndexOf('}');
                        if (i > 0)
                        {
                            s = s.Substring(0, i + 1);
                        }

                        JObject obj = JObject.Parse(s);
                        // The generated text is in the response field; a missing field gives an
                        // empty string.
                        aiResponse = obj["response"] != null ? obj["response"].ToString() : "";
                    }
                    else
                    {
                        aiResponse = $"[ERROR] HTTP {response.StatusCode}";
                    }

                    await ServicesLogHelper.Log(aiResponse);
                }
            }
            catch (TaskCanceledException tce)
            {
                aiResponse = "[ERROR] Timeout : Le serveur local n'a pas répondu à temps.";
                await ServicesLogHelper.Log(aiResponse);
            }
            catch (Exception ex)
            {
                aiResponse = "[ERROR] Exception: " + ex.Message;
                await ServicesLogHelper.Log(aiResponse);
            }

            return aiResponse;
        }

        /// <summary>
        /// Same flow as AskLocalAI but without setting HttpClient.Timeout, so the default of 100
        /// seconds applies. Its error strings carry only the status name or exception message, and
        /// a timeout lands in the general catch.
        /// </summary>
        public static async System.Threading.Tasks.Task<string> AskLocalAIWithoutTimeout(string aiPrompt, string aiFunction, string aiModel)
        {
            string aiResponse = "";
            if (string.IsNullOrWhiteSpace(aiModel))
            {
                return "";
            }

            // Clear AI model from last question if change in model.
            if (!string.IsNullOrWhiteSpace(LocalAIModel) && !LocalAIModel.Equals(aiModel))
            {
                // The stop task is not awaited; its process launch still runs before the task's
                // first await. Thread.Sleep then blocks this thread for 250 ms.
                ClearLocalAIModel();
                Thread.Sleep(250);
            }
            LocalAIModel = aiModel;
            string aiServerIPAndPort = await GetAIServerIPAndPortAsync();

            aiPrompt = System.Text.RegularExpressions.Regex.Replace(aiPrompt ?? "", @"\r\n|\n\r|\n|\r", " ");
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    string url = "http://" + aiServerIPAndPort + "/api/generate";

                    var content = new StringContent(JsonConvert.SerializeObject(new
                    {
                        model = aiModel,
                        prompt = aiPrompt,
                        stream = false,
                        options = new
                        {
                            num_predict = 1024,
                            temperature = 0.25,
                            top_p = 0.9,
                            stop = new string[]{ }
                        }
                    }), System.Text.Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await client.PostAsync(url, content);

                    if (response.IsSuccessStatusCode)
                    {
                        string s = await response.Content.ReadAsStringAsync();
                        int i = s.LastIndexOf('}');
                        if (i > 0)
                        {
                            s = s.Substring(0, i + 1);
                        }

                        JObject obj = JObject.Parse(s);
                        aiResponse = obj["response"] != null ? obj["response"].ToString() : "";
                    }
                    else
                    {
                        aiResponse = "[ERROR] " + response.StatusCode.ToString();
                    }

                    await ServicesLogHelper.Log(aiResponse);
                }
            }
            catch (Exception ex)
            {
                aiResponse = "[ERROR] " + ex.Message;
                await ServicesLogHelper.Log(aiResponse);
            }

            return aiResponse;
        }


        /// <summary>
        /// Sends only model, prompt and stream, parses the whole body without trimming, and logs
        /// only failures.
        /// </summary>
        public static async System.Threading.Tasks.Task<string> AskLocalAIOld(string aiPrompt, string aiFunction, string aiModel)
        {
            string aiResponse = "";
            if (string.IsNullOrWhiteSpace(aiModel))
            {
                return "";
            }
            // Clear AI model from last question if change in model.
            if (!string.IsNullOrWhiteSpace(LocalAIModel) && !LocalAIModel.Equals(aiModel))
            {
                ClearLocalAIModel();
                Thread.Sleep(250);
            }
            LocalAIModel = aiModel;
            string aiServerIPAndPort = await GetAIServerIPAndPortAsync();

            // Unlike in the other Ask methods, line breaks are removed rather than turned into
            // spaces, so a break between a and b gives "ab".
            aiPrompt = System.Text.RegularExpressions.Regex.Replace(aiPrompt ?? "", @"\r\n|\n\r|\n|\r", "");
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    string url = "http://" + aiServerIPAndPort + "/api/generate";

                    var content = new StringContent(JsonConvert.SerializeObject(new
                    {
                        model = aiModel,
                        prompt = aiPrompt,
                        stream = false
                    }), System.Text.Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await client.PostAsync(url, content);

                    if (response.IsSuccessStatusCode)
                    {
                        JObject obj = JObject.Parse(await response.Content.ReadAsStringAsync());
                        aiResponse = obj["response"] != null ? obj["response"].ToString() : "";
                    }
                    else
                    {
                        aiResponse = "[ERROR] " + response.StatusCode.ToString();
                        await ServicesLogHelper.Log(aiResponse);
                    }
                }
            }
            catch (Exception ex)
            {
                aiResponse = "[ERROR] " + ex.Message;
                await ServicesLogHelper.Log(aiResponse);
            }

            return aiResponse;
        }

        /// <summary>
        /// Launches the ollama command with stop and the current model name, without waiting for it
        /// to exit. It does nothing when no check has succeeded or no model is recorded, and a
        /// failure to launch is logged.
        /// </summary>
        internal static async Task ClearLocalAIModel()
        {
            try
            {
                if (isLocalAIDetected)
                {
                    if (!string.IsNullOrWhiteSpace(LocalAIModel))
                    {
                        Process.Start("ollama", "stop " + LocalAIModel)?.Dispose();
                        await ServicesLogHelper.Log("Ollama stop command triggered.");
                    }
                }
            }
            catch (Exception ex)
            {
                await ServicesLogHelper.Log("Error with Ollama stop command:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns a JSON string in every handled case: an error object when the audio file or
        /// ffmpeg is missing, or language with raw stdout and stderr when whisper wrote no JSON
        /// file. Otherwise it returns language and text from that file. Any exception returns an
        /// empty string instead.
        /// </summary>
        public static async System.Threading.Tasks.Task<string> TranscribeAsync(
        string audioFilePath,
        string language = "",
        string model = "small")
        {
            try
            {
                if (string.IsNullOrEmpty(audioFilePath) || !File.Exists(audioFilePath))
                {
                    await ServicesLogHelper.Log("TranscribeAsync - Audio file not found " + audioFilePath);
                    return @"{""error"": ""Audio file not found.""}";
                }

                string outputDir = Path.GetDirectoryName(audioFilePath);
                string baseName = Path.GetFileNameWithoutExtension(audioFilePath);
                // The whisper module names its JSON output after the audio file, so talk.wav
                // yields talk.json in output_dir, which is the audio file's own folder.
                string jsonFile = Path.Combine(outputDir, baseName + ".json");

                // --- 🧹 Clean old Whisper outputs for this file ---
                await ServicesLogHelper.LogAsync($"🧹 Cleaning old Whisper output files for {baseName}...");
                // Old outputs are deleted first so a JSON file left by an earlier run cannot be
                // read as this run's result; a file that can't be deleted is logged and skipped.
                foreach (var ext in new[] { ".json", ".txt", ".srt", ".vtt" })
                {
                    var oldFile = Path.Combine(outputDir, baseName + ext);
                    try
                    {
                        if (File.Exists(oldFile))
                        {
                            File.Delete(oldFile);
                            await ServicesLogHelper.LogAsync($"Deleted old file: {oldFile}");
                        }
                    }
                    catch (Exception ex)
                    {
                        await ServicesLogHelper.LogAsync($"⚠️ Could not delete {oldFile}: {ex.Message}");
                    }
                }

                // --- Ensure ffmpeg is available ---
                string ffmpegPath = await FfmpegHelper.EnsureFfmpegAvailableAsync();
                if (string.IsNullOrWhiteSpace(ffmpegPath) || !File.Exists(ffmpegPath))
                {
                    await ServicesLogHelper.LogAsync("❌ ffmpeg not available, aborting transcription.");
                    return JObject.FromObject(new { error = "ffmpeg not available" }).ToString();
                }

                var psi = new ProcessStartInfo
                {
                    FileName = "python", // adjust if using whisper.exe
                    Arguments = $"-m whisper \"{audioFilePath}\" --model {model} --output_dir \"{outputDir}\" --output_format json" + (string.IsNullOrEmpty(language) ? "" : " --language " + language),
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    StandardOutputEncoding = System.Text.Encoding.UTF8,
                    StandardErrorEncoding = System.Text.Encoding.UTF8
                };

                // ✅ Inject ffmpeg dir into PATH
                FfmpegHelper.AddFfmpegToPath(psi, ffmpegPath);

                await ServicesLogHelper.LogAsync($"▶️ Launching Whisper for {Path.GetFileName(audioFilePath)} with model '{model}'");
                await ServicesLogHelper.LogAsync($"    ffmpeg path added: {Path.GetDirectoryName(ffmpegPath)}");
                await ServicesLogHelper.LogAsync($"    Whisper args: {psi.Arguments}");

                string stdOut, stdErr;
                using (var process = new Process { StartInfo = psi })
                {
                    process.Start();
                    // Both streams are read at once, so a child that fills one pipe while the other is
                    // read does not block.
                    Task<string> stdErrTask = process.StandardError.ReadToEndAsync();
                    stdOut = await process.StandardOutput.ReadToEndAsync();
                    stdErr = await stdErrTask;
                    process.WaitForExit();
                }

                // Whether this JSON file exists is the only success test; the exit code is not
                // checked.
                if (!File.Exists(jsonFile))
                {
                    await ServicesLogHelper.LogAsync($"⚠️ JSON file not found, returning raw output.");
                    return JObject.FromObject(new
                    {
                        language = "unknown",
                        text = !string.IsNullOrWhiteSpace(stdOut) ? stdOut.Trim() : "",
                        error = !string.IsNullOrWhiteSpace(stdErr) ? stdErr.Trim() : null
                    }).ToString();
                }

                string jsonContent;
                using (var reader = new StreamReader(jsonFile, System.Text.Encoding.UTF8))
                {
                    jsonContent = await reader.ReadToEndAsync();
                }

                // language and text are the top-level fields whisper writes; if either is missing,
                // it falls back to unknown or an empty string.
                var obj = JObject.Parse(jsonContent);
                string detectedLanguage = obj["language"]?.ToString() ?? "unknown";
                string text = obj["text"]?.ToString()?.Trim() ?? "";

                // The log keeps at most the first 200 characters; Math.Min keeps Substring in
                // range for shorter text.
                await ServicesLogHelper.LogAsync($"✅ Transcription completed: {text.Substring(0, Math.Min(200, text.Length))}...");
                return JObject.FromObject(new
                {
                    language = detectedLanguage,
                    text = text
                }).ToString();
            }
            catch (Exception ex)
            {
                await ServicesLogHelper.LogAsync($"❌ TranscribeAsync error: {ex.Message}");
                return "";
            }
        }





        /// <summary>
        /// Synchronous variant that runs whisper.exe with the base model and txt output in the
        /// audio file's folder. It returns that text file's contents, or an [ERROR] string when the
        /// file is missing or anything throws. For example, talk.mp3 is read back as talk.txt next
        /// to it. The logging calls block on Wait.
        /// </summary>
        public static string SpeechToText(string mp3Path, string language = "")
        {
            try
            {
                string txtPath = Path.ChangeExtension(mp3Path, ".txt");

                string whisperPath = @"whisper.exe";

                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = whisperPath,
                    Arguments = $"\"{mp3Path}\" --model base --output_format txt" + (string.IsNullOrEmpty(language) ? "" : " --language " + language),
                    WorkingDirectory = Path.GetDirectoryName(mp3Path),
                    UseShellExecute = false,
                    // Nothing reads whisper's output here, so it is not redirected: a full pipe
                    // would block whisper and WaitForExit with it.
                    RedirectStandardOutput = false,
                    RedirectStandardError = false,
                    CreateNoWindow = true
                };

                using (Process process = Process.Start(psi))
                {
                    process.WaitForExit();
                }

                if (File.Exists(txtPath))
                    return File.ReadAllText(txtPath);
                else
                {
                    ServicesLogHelper.LogAsync($"[ERROR] Transcription output not found at {txtPath}").Wait();
                    return "[ERROR] Transcription output not found.";
                }
            }
            catch (Exception ex)
            {
                ServicesLogHelper.LogAsync($"SpeechToText [ERROR] {ex.Message}").Wait();
                return "[ERROR] " + ex.Message;
            }
        }




    }
}
