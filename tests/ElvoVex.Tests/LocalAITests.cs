using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Windows.Storage;
using Xunit;

namespace ElvoVex.Tests
{
    // LOCAL_AI against the Ollama stand-in (stubs/Ollama/ollama) and, for speech, the whisper
    // stand-in (stubs/whisper) with ffmpeg.exe (stubs/ffmpeg) in the program's folder.
    public class LocalAITests : IDisposable
    {
        private static readonly string ConfigFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VelmevexMini", "local-ai-server.txt");
        private readonly string oldPath = Environment.GetEnvironmentVariable("PATH");
        private readonly string oldPythonPath = Environment.GetEnvironmentVariable("PYTHONPATH");
        private readonly string folder = Path.Combine(Path.GetTempPath(), "localai-" + Guid.NewGuid().ToString("N"));

        public LocalAITests()
        {
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("PATH", TestSupport.Stub("Ollama") + ":" + oldPath);
            Environment.SetEnvironmentVariable("PYTHONPATH", TestSupport.Stub("whisper"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PATH", oldPath);
            Environment.SetEnvironmentVariable("PYTHONPATH", oldPythonPath);
            Directory.Delete(folder, true);
        }

        [Fact]
        public async Task ModelServerIsDetectedListedAndAsked()
        {
            int port = TestSupport.FreeTcpPort();
            string host = "127.0.0.1:" + port;
            Environment.SetEnvironmentVariable("OLLAMA_HOST", host);
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
            File.WriteAllText(ConfigFile, host + "\n");
            Process server = TestSupport.Start("python3", $"\"{TestSupport.Stub("Ollama", "ollama")}\" serve llama3.2:latest mistral:7b");
            try
            {
                TestSupport.WaitForTcpPort(port);

                Assert.Equal("True", (await ServicesLocalAIHelper.IsLocalAIRunningAsync()).ToString());
                var models = await ServicesLocalAIHelper.GetInstalledModelsAsync();
                Assert.Equal("llama3.2:latest;mistral:7b", string.Join(";", models.Select(m => m.Name)));

                // The reply is the server's JSON text; line breaks in the prompt became spaces.
                JObject reply = JObject.Parse(await ServicesLocalAIHelper.AskLocalAI("Say\r\nhello", "context", "llama3.2:latest"));
                Assert.Equal("llama3.2:latest", (string)reply["model"]);
                Assert.Equal("Say hello", (string)reply["prompt"]);
                Assert.Equal("", await ServicesLocalAIHelper.AskLocalAI("Say hello", "context", " "));
                Assert.Equal("[ERROR] HTTP NotFound", await ServicesLocalAIHelper.AskLocalAI("Say hello", "context", "unknown"));

                // Asking another model stops the one asked before ("ollama stop <model>").
                await ServicesLocalAIHelper.AskLocalAI("Say hello", "context", "llama3.2:latest");
                await ServicesLocalAIHelper.AskLocalAI("Say hello", "context", "mistral:7b");
                string loaded = "";
                using (var client = new WebClient())
                {
                    for (int i = 0; i < 50 && loaded != "mistral:7b"; i++, Thread.Sleep(100))
                        loaded = string.Join(";", JObject.Parse(client.DownloadString("http://" + host + "/api/ps"))["models"].Select(m => (string)m["name"]));
                }
                Assert.Equal("mistral:7b", loaded);
            }
            finally
            {
                TestSupport.Stop(server);
                File.Delete(ConfigFile);
            }
        }

        [Fact]
        public async Task SpokenWavIsTranscribed()
        {
            File.Copy(TestSupport.Stub("ffmpeg", "ffmpeg.exe"), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg.exe"), true);
            File.Delete(Path.Combine(ApplicationData.Current.LocalFolder.Path, "bin", "ffmpeg.exe"));
            string wav = Path.Combine(folder, "talk.wav");
            TestSupport.Start("espeak-ng", $"-w \"{wav}\" \"hello world this is a test\"").WaitForExit();

            JObject result = JObject.Parse(await ServicesLocalAIHelper.TranscribeAsync(wav, "en", "small"));
            Assert.Equal("en", (string)result["language"]);
            Assert.NotEqual("", (string)result["text"]);
            Assert.Null(result["error"]);

            JObject missing = JObject.Parse(await ServicesLocalAIHelper.TranscribeAsync(Path.Combine(folder, "none.wav"), "en", "small"));
            Assert.Equal("Audio file not found.", (string)missing["error"]);
        }
    }
}
