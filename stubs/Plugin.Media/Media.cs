// Stand-in for Xam.Plugin.Media (not served here): the phone's camera and photo gallery are a
// device, so both hand over the picture file that the phone stand-in names in PhotoPath. With no
// such file there is no photo source, and the callers' own early returns take over.
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public class CrossMedia
    {
        public static string PhotoPath { get; set; }

        public static CrossMedia Current { get; } = new CrossMedia();

        public bool IsPickPhotoSupported => File.Exists(PhotoPath);

        public bool IsCameraAvailable => File.Exists(PhotoPath);

        public bool IsTakePhotoSupported => File.Exists(PhotoPath);

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            return Task.FromResult(new MediaFile(PhotoPath));
        }

        // The camera stores its picture under the options' Directory and Name, as a phone does.
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var folder = Path.Combine(Path.GetTempPath(), options.Directory ?? string.Empty);
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, options.Name ?? Path.GetFileName(PhotoPath));
            File.Copy(PhotoPath, path, true);
            return Task.FromResult(new MediaFile(path));
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Medium
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
    }

    public class StoreCameraMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public string Directory { get; set; }
        public string Name { get; set; }
    }

    public class MediaFile
    {
        readonly string path;

        public MediaFile(string path)
        {
            this.path = path;
        }

        public Stream GetStream()
        {
            return File.OpenRead(path);
        }
    }
}
