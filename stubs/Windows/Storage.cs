// Stand-in for the Windows runtime's app storage: the package's LocalFolder is a real folder on
// disk (under the user's local application data), and files in it are plain files.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Windows.Storage
{
    public enum CreationCollisionOption
    {
        ReplaceExisting,
        OpenIfExists,
    }

    public sealed class StorageFile
    {
        internal StorageFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public sealed class StorageFolder
    {
        internal StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Task<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            Directory.CreateDirectory(Path);
            string path = System.IO.Path.Combine(Path, desiredName);
            if (!File.Exists(path) || options == CreationCollisionOption.ReplaceExisting)
                File.WriteAllBytes(path, new byte[0]);
            return Task.FromResult(new StorageFile(path));
        }
    }

    public sealed class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        public StorageFolder LocalFolder { get; } = new StorageFolder(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Packages", ApplicationModel.Package.Current.Id.FamilyName, "LocalState"));
    }

    public static class FileIO
    {
        public static Task AppendTextAsync(StorageFile file, string contents)
        {
            File.AppendAllText(file.Path, contents);
            return Task.CompletedTask;
        }
    }
}
