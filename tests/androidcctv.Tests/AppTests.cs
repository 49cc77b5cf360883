/*
 * Xunit tests that drive the whole app through Phone and Servers. The static constructor points
 * DEVICE_FOLDER at a fresh temp folder, starts the servers for Email on port 9100 and records
 * every alert title. Each test's constructor then resets the network profile, deletes data001.json
 * and starts MainActivity again. Helpers run Phone's Screen and Touch on the main thread and poll
 * the printed screen, and the tests run one at a time because they share this static state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AndroidX.Core.App;
using androidcctv.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The phone and the servers, started once: the app starts anew in each test, as MainActivity starts it.</summary>
public partial class AppTests
{
    public const string Email = "me@example.com";
    /// <summary>
    /// Five folders up from the test output folder, then into the sample frames that Servers
    /// streams and serves under /sample.
    /// </summary>
    public static readonly string Frames = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/Servers/sample"));
    static readonly string device = Directory.CreateTempSubdirectory("device").FullName;
    /// <summary>
    /// The folder MainActivity creates: DEVICE_FOLDER, then storage, the Download directory and
    /// cctv.
    /// </summary>
    public static readonly string Cctv = Path.Combine(device, "storage", "Download", "cctv");
    static readonly List<string> alerts = new List<string>();

    static AppTests()
    {
        // Must be set before Servers or Phone start, since the storage and app-data paths read
        // this variable on every call.
        Environment.SetEnvironmentVariable("DEVICE_FOLDER", device);
        // The ad text is a link and a banner image joined by a hyphen;
        // AdBannerOpensItsHttpLinkOnly expects each part back.
        Servers.Start(new[] { Email, "9100", Frames, "http://www.vendor.example/cctv-https://images.example/sample/007.jpg" });
        // This is a second subscriber beside the one Forms.Init adds, so titles are kept while
        // that subscriber still answers each alert.
        MessagingCenter.Subscribe<Page, AlertArguments>(typeof(AppTests), Page.AlertSignalName, (page, alert) => alerts.Add(alert.Title));
    }

    public AppTests()
    {
        Connectivity.ConnectionProfiles = new[] { ConnectionProfile.WiFi };
        // Each test then starts without the file that an earlier test left in the app folder.
        File.Delete(Path.Combine(FileSystem.AppDataDirectory, "data001.json"));
        // Runs MainActivity.OnCreate again; Forms.Init returns early after its first call, so the
        // Forms setup from the first test stays.
        Phone.Start();
    }

    public static Task<T> Ui<T>(Func<T> action) => Device.InvokeOnMainThreadAsync(action);

    public static Task Touch(string command) => Ui(() => Phone.Touch(command));

    /// <summary>Waits until the screen shows the text, and gives the screen.</summary>
    public static Task<string> WaitFor(string text, int seconds = 10) => WaitFor(screen => screen.Contains(text), text, seconds);

    public static async Task<string> WaitFor(Func<string, bool> shown, string what, int seconds = 10)
    {
        var screen = "";
        // Polls every 100 ms; screen keeps the last text read, so the failure message shows it.
        for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < seconds; await Task.Delay(100))
            if (shown(screen = await Ui(Phone.Screen)))
                return screen;
        throw new Xunit.Sdk.XunitException($"no {what} on the screen:\n{screen}");
    }

    /// <summary>Waits for an alert after the first <paramref name="seen"/>, and gives its title.</summary>
    public static async Task<string> NextAlert(int seen)
    {
        // Waits up to 100 times 100 ms, about 10 s; with seen = 2 the result is alerts[2], the
        // third title recorded.
        for (int i = 0; i < 100 && alerts.Count <= seen; i++)
            await Task.Delay(100);
        return alerts.Count > seen ? alerts[seen] : "no alert";
    }

    /// <summary>Takes the steps with every web request failing, as with no network.</summary>
    public static async Task Offline(Func<int, Task> steps)
    {
        var (web, http) = (WebRequest.DefaultWebProxy, HttpClient.DefaultProxy);
        // Both proxies are switched to loopback port 1 for the steps. The steps receive the alert
        // count from before they ran, so NextAlert sees only new alerts, and finally restores the
        // old proxies even when a step throws.
        WebRequest.DefaultWebProxy = HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:1");
        try { await steps(alerts.Count); }
        finally { (WebRequest.DefaultWebProxy, HttpClient.DefaultProxy) = (web, http); }
    }

    public static async Task Login(string email = Email)
    {
        await WaitFor("== LoginPage");
        await Touch("type 1 " + email);
        // Picks the first touchable element whose text contains Login.
        await Touch("tap Login");
    }

    [Fact]
    public async Task StartShowsLoadingThenTheLoginPage()
    {
        Assert.Contains("label: Loading...", await Ui(Phone.Screen));
        await Task.Delay(1500);
        // The Loading page is still shown 1.5 s after start, and the login page must then appear
        // within 3 s.
        Assert.Contains("== Loading", await Ui(Phone.Screen));
        await WaitFor("== LoginPage", 3);
    }

    [Fact]
    public async Task AdBannerOpensItsHttpLinkOnly()
    {
        await WaitFor("image button: https://images.example/sample/007.jpg");
        await Touch("tap image button");
        await Task.Delay(300);
        Assert.Equal("http://www.vendor.example/cctv", Browser.Opened.Last().ToString());

        int opened = Browser.Opened.Count;
        // With the page's link swapped to an ftp address, the next tap must open nothing.
        await Ui(() => ((LoginPage)Shell.Current.CurrentPage).links = "ftp://vendor.example/cctv");
        await Touch("tap image button");
        await Task.Delay(300);
        Assert.Equal(opened, Browser.Opened.Count);

        await Offline(async seen => Assert.Null((await Ui(() => new LoginPage())).images));
    }

    [Fact]
    public async Task LoginStoresTheRelaysAnswerOrSaysItCannot()
    {
        await Login("nobody@example.com");
        // The relay refuses an unregistered email, and the test expects this message in the email
        // entry.
        await WaitFor("entry (email address): Cant LogIn Run Server with your email.");
        await Offline(async seen =>
        {
            await Login();
            Assert.Equal("Error", await NextAlert(seen));
        });

        await Login();
        var screen = await WaitFor("== CctvPage");
        // Taken from the relay's answer for Email: the loopback address and port 9100, as Servers
        // registered them.
        Assert.Contains("entry (ip): 127.0.0.1", screen);
        Assert.Contains("entry (port): 9100", screen);
        Assert.Equal(Email, await Ui(() => Application.Current.Properties["email"]));
    }

    [Fact]
    public async Task NextLoginPageShowsTheSavedEmailAndClearsTheSession()
    {
        await Login();
        await WaitFor("== CctvPage");
        // A fresh LoginPage must show the email saved by the login, while the email and ip
        // properties are gone.
        var email = await Ui(() => new LoginPage().FindByName<Entry>("emailLogcontrol").Text);
        Assert.Equal(Email, email);
        Assert.False(await Ui(() => Application.Current.Properties.ContainsKey("email") || Application.Current.Properties.ContainsKey("ip")));
    }

    [Fact]
    public async Task CctvPageWithoutLoginGoesToTheLoginPage()
    {
        await WaitFor("== LoginPage");
        // Without a login, the CCTV tab must lead back to the login page.
        await Touch("tab CctvPage");
        await WaitFor("== LoginPage");
    }
}
