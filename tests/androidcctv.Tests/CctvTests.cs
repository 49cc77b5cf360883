/*
 * Drives the CCTV page end to end through text commands and checks the rendered screen text, the
 * frame and save folders, posted notifications and alerts. Connect logs in, taps Connect and waits
 * until four camera pictures are shown, and the frame, motion-save and stop tests all start from
 * it. Tests that look at alerts or notifications first record how many already exist so that only
 * later entries are checked. The close test instead starts a separate device process and talks to
 * it over standard input and output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AndroidX.Core.App;
using Xamarin.Forms;
using Xunit;

public partial class AppTests
{
    /// <summary>
    /// Counts camera images in the screen text, so four means every camera slot shows a frame,
    /// while the sample picture shown before connecting has a different label and is not counted.
    /// </summary>
    static int Pictures(string screen) => Regex.Matches(screen, "image: picture of").Count;

    async Task Connect()
    {
        await Login();
        await WaitFor("== CctvPage");
        await Touch("tap Connect");
        await WaitFor(screen => Pictures(screen) == 4, "four camera pictures");
    }

    [Fact]
    public async Task ConnectShowsEachCamerasFrames()
    {
        await Connect();
        // Each frame file is reduced to its byte length as text, because the screen labels a
        // camera picture with a number that the next assertion looks up among these lengths.
        var sizes = Directory.GetFiles(Frames).Select(f => new FileInfo(f).Length.ToString()).ToArray();
        var first = await Ui(Phone.Screen);
        Assert.All(Regex.Matches(first, @"image: picture of (\d+)"), m => Assert.Contains(m.Groups[1].Value, sizes));
        // Requiring four pictures on a screen that differs from the first shows that frames keep
        // arriving, not just a single still.
        await WaitFor(screen => Pictures(screen) == 4 && screen != first, "new frames");
    }

    [Fact]
    public async Task WifiOnlyKeepsOffOtherNetworksAndARefusedServerGivesAnError()
    {
        await Login();
        await WaitFor("== CctvPage");
        await Touch("network cellular");
        await Touch("tap Connect");
        // A fixed pause instead of a wait, because the assertion is that no picture appears while
        // only the cellular network is selected.
        await Task.Delay(1500);
        var screen = await Ui(Phone.Screen);
        Assert.Contains("entry (ip): 127.0.0.1", screen);
        Assert.Equal(0, Pictures(screen));

        // After the switch is toggled, the same cellular network is allowed to connect and a
        // picture must appear.
        await Touch("toggle switch");
        await Touch("tap Connect");
        await WaitFor(shown => Pictures(shown) > 0, "a camera picture");

        // seen is the alert count before the bad attempts, so the refused connection gives alert
        // number seen and the non-numeric port gives seen + 1.
        int seen = alerts.Count;
        await Touch("type 1 127.0.0.1");
        await Touch("type 2 1");
        await Touch("tap Connect");
        Assert.Equal("Error", await NextAlert(seen));
        // A port that is not a number must also end in an Error alert.
        await Touch("type 2 abc");
        await Touch("tap Connect");
        Assert.Equal("Error", await NextAlert(seen + 1));
    }

    [Fact]
    public async Task EachMotionFrameIsSavedWithANotification()
    {
        int posted = NotificationManagerCompat.Posted.Count;
        await Connect();
        // Motion frames are saved under a folder named A plus today's date as yyyyMMdd, and the
        // file with the newest write time is the latest save.
        var folder = Path.Combine(Cctv, "A" + DateTime.Now.ToString("yyyyMMdd"));
        var saved = Directory.GetFiles(folder).OrderBy(File.GetLastWriteTime).Last();
        Assert.Matches(@"^a\d\d_\d\d_\d\d_\d+\.jpg$", Path.GetFileName(saved));
        // A byte-for-byte match shows the saved file is an unchanged camera frame.
        Assert.Contains(Directory.GetFiles(Frames), frame => File.ReadAllBytes(frame).SequenceEqual(File.ReadAllBytes(saved)));
        // Skipping the earlier count leaves only notifications posted during this test.
        var alert = NotificationManagerCompat.Posted.Skip(posted).First();
        Assert.Equal("CCTV SENSED MOVING", alert.Title);
        Assert.NotNull(alert.Picture);
    }

    [Fact]
    public async Task StopEndsStreamingAndShowsTheSampleAgain()
    {
        await Connect();
        await Touch("tap Stop");
        // After Stop, all four image slots fall back to the sample picture, and the ip and port
        // entries show their values again.
        await WaitFor(shown => Regex.Matches(shown, "image: https://images.example/sample/007.jpg").Count == 4
            && shown.Contains("entry (ip): 127.0.0.1") && shown.Contains("entry (port): 9100"), "the sample picture, ip and port", 15);

        // A PC server that closes the connection and is gone: streaming ends, the reconnect is refused.
        var server = new TcpListener(IPAddress.Loopback, 0);
        // Binding to port 0 lets the system pick a free port, which is only known after Start, so
        // it is read back from LocalEndpoint.
        server.Start();
        var port = ((IPEndPoint)server.LocalEndpoint).Port.ToString();
        // The port is both stored in the application properties and typed into the entry, so after
        // streaming ends the page is expected to show this port.
        await Ui(() => Application.Current.Properties["port"] = port);
        await Touch("type 2 " + port);
        int seen = alerts.Count;
        await Touch("tap Connect");
        // The app's connection is accepted, then the listener is stopped before the client is
        // closed, so the app sees the stream end and any reconnect is refused, which gives the
        // Error alert checked last.
        var closed = await server.AcceptTcpClientAsync();
        server.Stop();
        closed.Close();
        await WaitFor(shown => Regex.Matches(shown, "image: https://images.example/sample/007.jpg").Count == 4
            && shown.Contains("entry (ip): 127.0.0.1") && shown.Contains("entry (port): " + port), "the sample picture after the server went");
        Assert.Equal("Error", await NextAlert(seen));
    }

    [Fact]
    public async Task TestNotificationShowsTheSamplePicture()
    {
        await Login();
        await WaitFor("== CctvPage");
        // While offline, tapping Test Notification must raise an Error alert instead of posting
        // anything.
        await Offline(async seen =>
        {
            await Touch("tap Test Notification");
            Assert.Equal("Error", await NextAlert(seen));
        });
        await Touch("tap Test Notification");
        // Polls up to 50 times at 100 ms, about 5 seconds; if the notification never arrives, Last
        // throws and fails the test.
        for (int i = 0; i < 50 && !NotificationManagerCompat.Posted.Any(n => n.Title == "Notification Title Test"); i++)
            await Task.Delay(100);
        var notification = NotificationManagerCompat.Posted.Last(n => n.Title == "Notification Title Test");
        // The attached picture must arrive with a size of 80 by 56.
        Assert.Equal((80, 56), (notification.Picture.Width, notification.Picture.Height));
    }

    [Fact]
    public void CloseEndsTheAppsProcess()
    {
        // Device.dll runs as its own dotnet process so Close can end a real process; redirected
        // streams let the test read screen text and send commands.
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Device.dll"))
        { RedirectStandardInput = true, RedirectStandardOutput = true };
        using var device = Process.Start(start);
        void ReadUntil(string text)
        {
            string line;
            // Skips output lines until one contains the text; if the process ends first, ReadLine
            // returns null and the loop stops without failing.
            while ((line = device.StandardOutput.ReadLine()) != null && !line.Contains(text)) { }
        }
        ReadUntil("== LoginPage");
        device.StandardInput.WriteLine("type 1 " + Email);
        device.StandardInput.WriteLine("tap Login");
        ReadUntil("== CctvPage");
        device.StandardInput.WriteLine("tap Close");
        // Allows 10 seconds for the process to exit after Close.
        Assert.True(device.WaitForExit(10000));
    }
}
