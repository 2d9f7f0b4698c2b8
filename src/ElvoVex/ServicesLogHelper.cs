using System;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;

namespace ElvoVex
{
    internal static class ServicesLogHelper
    {
        private static readonly SemaphoreSlim _logSemaphore = new SemaphoreSlim(1, 1);

        // Fire-and-forget logging (preferred for most call sites)
        public static async Task LogAsync(string message)
        {
            try
            {
                await Log(message);
            }
            catch { }
        }

        public static async Task Log(string message)
        {
            try
            {
                var formatted = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}{Environment.NewLine}";
                var localFolder = ApplicationData.Current.LocalFolder;
                var file = await localFolder.CreateFileAsync("services-log.txt", CreationCollisionOption.OpenIfExists);

                await FileIO.AppendTextAsync(file, formatted + Environment.NewLine);
            }
            catch
            {
                // Logging should never break the main flow!
            }
        }

        public static void ClearLog()
        {
        }
    }
}
