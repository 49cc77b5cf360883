// Stand-in for the Xamarin.Essentials device APIs that androidcctv calls (the served package's .NET
// build only throws NotImplementedInReferenceAssemblyException): the phone's browser, network
// state and app folder, as the Device program's phone has them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Browser
    {
        /// <summary>Every address the browser was asked to open, oldest first.</summary>
        public static List<Uri> Opened { get; } = new List<Uri>();

        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri), BrowserLaunchMode.SystemPreferred);

        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            Opened.Add(uri);
            Console.WriteLine($"[browser] opens {uri}");
            return Task.CompletedTask;
        }
    }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public enum ConnectionProfile { Unknown, Bluetooth, Cellular, Ethernet, WiFi }

    /// <summary>The phone's network, settable; it starts as an emulator does, on the Internet over WiFi.</summary>
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
        public static IEnumerable<ConnectionProfile> ConnectionProfiles { get; set; } = new[] { ConnectionProfile.WiFi };
    }

    public static class FileSystem
    {
        /// <summary>The app's private folder under the device folder (DEVICE_FOLDER, else a temp folder).</summary>
        public static string AppDataDirectory => Directory.CreateDirectory(Path.Combine(
            Environment.GetEnvironmentVariable("DEVICE_FOLDER") ?? Path.Combine(Path.GetTempPath(), "androidcctv-device"),
            "data", "androidcctv", "files")).FullName;
    }

    public static class Platform
    {
        public static void Init(object activity, object bundle) { }
    }
}
