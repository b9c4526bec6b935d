// Stand-in for the Xam.Plugin.Media package (not served): the camera and the photo gallery. The
// picture that the camera takes or the gallery gives is the file named by STANDIN_PHOTO; with it
// unset the user cancels and no photo comes back. The picture is handed on as it is.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();
    }

    internal class MediaImplementation : IMedia
    {
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;
        public bool IsTakeVideoSupported => true;
        public bool IsPickVideoSupported => true;

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Photo("camera");

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options) => Photo("gallery");

        private static Task<MediaFile> Photo(string source)
        {
            var path = Environment.GetEnvironmentVariable("STANDIN_PHOTO");
            Console.WriteLine($"[device] {source}: " + (string.IsNullOrEmpty(path) ? "cancelled" : path));
            return Task.FromResult(string.IsNullOrEmpty(path) ? null : new MediaFile(path));
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        bool IsTakeVideoSupported { get; }
        bool IsPickVideoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options);
    }

    public enum PhotoSize { Small, Medium, MaxWidthHeight }

    public enum CameraDevice { Rear }

    public class StoreCameraMediaOptions
    {
        public bool SaveToAlbum { get; set; }
        public string Directory { get; set; }
        public CameraDevice DefaultCamera { get; set; }
        public int? MaxWidthHeight { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; }
        public bool? AllowCropping { get; set; }
        public bool RotateImage { get; set; }
    }

    public class PickMediaOptions
    {
        public int? MaxWidthHeight { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; }
        public bool RotateImage { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path) => Path = path;

        public string Path { get; }

        bool disposed;

        /// <summary>A new stream on the picture each time, until the file is disposed.</summary>
        public Stream GetStream() => disposed ? throw new ObjectDisposedException(nameof(MediaFile)) : File.OpenRead(Path);

        public void Dispose() => disposed = true;
    }
}
