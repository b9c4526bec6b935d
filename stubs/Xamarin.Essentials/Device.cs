// Stand-in for the device parts of Xamarin.Essentials (DeviceInfo, DeviceDisplay, AppInfo, Vibration,
// Flashlight, TextToSpeech, Browser, Launcher, Share, Connectivity). There is no phone here: each
// reports a plain device and prints what the device would do.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Reports a fixed virtual Android phone and prints a console line in place of each device
    /// action. Xamarin.Essentials instead reads and drives the real device.
    /// </summary>
    internal static class DeviceLog
    {
        public static Task Print(string what)
        {
            Console.WriteLine("[device] " + what);
            return Task.CompletedTask;
        }
    }

    public static class DeviceInfo
    {
        public static string Model => "stand-in";
        public static string Manufacturer => "stand-in";
        public static string Name => Environment.MachineName;
        public static string VersionString => Environment.OSVersion.Version.ToString();
        public static DevicePlatform Platform => new DevicePlatform("Android");
        public static DeviceIdiom Idiom => new DeviceIdiom("Phone");
        public static DeviceType DeviceType => DeviceType.Virtual;
    }

    public readonly struct DevicePlatform
    {
        private readonly string _name;
        public DevicePlatform(string name) => _name = name;
        public override string ToString() => _name;
    }

    public readonly struct DeviceIdiom
    {
        private readonly string _name;
        public DeviceIdiom(string name) => _name = name;
        public override string ToString() => _name;
    }

    public enum DeviceType { Virtual }

    public static class DeviceDisplay
    {
        /// <summary>A 1080 x 2340 pixel phone screen at density 3.</summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2340, 3);
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class AppInfo
    {
        /// <summary>
        /// Version and build are read from the running assembly's version, not from an installed
        /// app package.
        /// </summary>
        private static Version Version => (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName().Version;

        public static string VersionString => Version.ToString(3);
        public static string BuildString => Version.Revision.ToString();

        public static void ShowSettingsUI() => DeviceLog.Print("show this app's settings");
    }

    public static class Vibration
    {
        public static void Vibrate() => DeviceLog.Print("vibrate");

        public static void Vibrate(TimeSpan duration) => DeviceLog.Print($"vibrate {duration.TotalMilliseconds} ms");
    }

    public static class Flashlight
    {
        public static Task TurnOnAsync() => DeviceLog.Print("flashlight on");

        public static Task TurnOffAsync() => DeviceLog.Print("flashlight off");
    }

    public class FeatureNotSupportedException : NotSupportedException { }

    public class PermissionException : UnauthorizedAccessException { }

    public static class TextToSpeech
    {
        public static Task SpeakAsync(string text) => DeviceLog.Print("say: " + text);
    }

    public enum BrowserLaunchMode { SystemPreferred }

    public static class Browser
    {
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode) => DeviceLog.Print($"open {uri} in the browser ({launchMode})");
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri) => DeviceLog.Print($"open {uri} in its app");
    }

    public class ShareTextRequest
    {
        public string Text { get; set; }
        public string Title { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request) => DeviceLog.Print($"share \"{request.Text}\" ({request.Title})");
    }

    public enum ConnectionProfile { }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
    }

    /// <summary>The network here doesn't change, so ConnectivityChanged is never raised.</summary>
    public static class Connectivity
    {
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }
}
