// Stand-in for the Android API (Mono.Android) that the Android head calls. There is no Android here:
// the context is this machine, its external storage is the user's home folder, and an activity that
// is started is printed.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Android.Content;
using Android.Content.PM;

namespace Android.App
{
    public class Application
    {
        public static Context Context { get; } = new Context();
    }
}

namespace Android.Content
{
    public class Context
    {
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public PackageManager PackageManager { get; } = new PackageManager();
        /// <summary>The Android head's assembly plays the app's package.</summary>
        public string PackageName => "csApp.Droid";

        public void StartActivity(Intent intent) => Console.WriteLine($"[android] start activity {intent.Action} (flags {intent.Flags})");
    }

    public class ContentResolver { }

    public class Intent
    {
        public Intent(string action) => Action = action;

        public string Action { get; }
        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        MultipleTask = 0x08000000,
        NewTask = 0x10000000,
    }
}

namespace Android.Content.PM
{
    public class PackageManager
    {
        /// <summary>The package's version is the version of the loaded assembly of that name.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo
        {
            VersionName = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == packageName).GetName().Version.ToString(),
        };
    }

    public class PackageInfo
    {
        public string VersionName { get; set; }
    }

    [Flags]
    public enum PackageInfoFlags { }
}

namespace Android.Provider
{
    public class Settings
    {
        public const string ActionApplicationSettings = "android.settings.APPLICATION_SETTINGS";

        public class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>Only android_id is kept: 16 hex digits made from this machine's name.</summary>
            public static string GetString(ContentResolver resolver, string name) => name == AndroidId
                ? Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName)), 0, 8).ToLowerInvariant()
                : null;
        }
    }
}

namespace Android.OS
{
    public static class Environment
    {
        public const string MediaMounted = "mounted";
        public const string DirectoryDocuments = "Documents";

        public static string ExternalStorageState => MediaMounted;
        public static Java.IO.File ExternalStorageDirectory =>
            new Java.IO.File(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile));
    }
}

namespace Java.IO
{
    public class File
    {
        private readonly string _path;

        public File(string path) => _path = path;

        public string AbsolutePath => System.IO.Path.GetFullPath(_path);
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>A device updates the ids of its libraries' resources here; this host has none.</summary>
        public static void UpdateIdValues() { }
    }
}
