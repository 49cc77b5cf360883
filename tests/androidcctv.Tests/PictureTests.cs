/*
 * Covers the saved-pictures browser, the items list and the About page through the same text
 * commands. OpenFolder copies one frame under two names into a dated folder below Cctv and opens
 * that folder from the saved pictures tab. Delete finds a row by name in the screen text and taps
 * the bracketed number of its Delete button. Every test waits for the login page before switching
 * tabs.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xunit;

public partial class AppTests
{
    /// <summary>Saves two pictures in a folder and opens it on the saved pictures tab.</summary>
    static async Task<string> OpenFolder()
    {
        // CreateDirectory does not fail when the folder already exists, and File.Copy with
        // overwrite lets repeated runs reuse the same file names.
        var folder = Directory.CreateDirectory(Path.Combine(Cctv, "A20260101")).FullName;
        foreach (var name in new[] { "a10_00_00_1.jpg", "a10_00_01_2.jpg" })
            File.Copy(Path.Combine(Frames, "007.jpg"), Path.Combine(folder, name), true);
        await WaitFor("== LoginPage");
        await Touch("tab ListViewPage1");
        await Touch("tap A20260101");
        return folder;
    }

    /// <summary>
    /// For a row such as "row: a10_00_00_1.jpg | [3] button Delete" this taps "tap 3"; if no row
    /// matches, the group is empty and only "tap " is sent.
    /// </summary>
    static Task Delete(string screen, string name) =>
        Touch("tap " + Regex.Match(screen, $@"row: .*{name} \| \[(\d+)\] button Delete").Groups[1].Value);

    [Fact]
    public async Task SavedPicturesBrowseFoldersAndDelete()
    {
        var folder = await OpenFolder();
        var screen = await WaitFor("toolbar " + folder);
        Assert.Contains("label: a10_00_01_2.jpg", screen);
        await Delete(screen, "a10_00_00_1.jpg");
        await WaitFor(shown => !shown.Contains("a10_00_00_1.jpg"), "the list without the deleted file");
        Assert.False(File.Exists(Path.Combine(folder, "a10_00_00_1.jpg")));

        // The newline after Cctv keeps the wait from matching a toolbar that shows a subfolder
        // path starting with the same text.
        await Touch("tap ../");
        screen = await WaitFor("toolbar " + Cctv + "\n");
        // Deleting the folder row removes the directory together with the picture still inside it.
        await Delete(screen, "A20260101");
        await WaitFor(shown => !shown.Contains("A20260101"), "the list without the deleted folder");
        Assert.False(Directory.Exists(folder));
    }

    [Fact]
    public async Task TappingAPictureShowsItUntilGoBack()
    {
        var folder = await OpenFolder();
        await WaitFor("label: a10_00_01_2.jpg");
        await Touch("tap a10_00_01_2.jpg");
        var screen = await WaitFor("== ViewDetailPage");
        Assert.Contains("toolbar a10_00_01_2.jpg", screen);
        // The detail page shows the picture by its full file path.
        Assert.Contains("image: file " + Path.Combine(folder, "a10_00_01_2.jpg"), screen);
        await Touch("tap Go Back");
        await WaitFor("toolbar " + folder);
    }

    [Fact]
    public async Task ItemsListAddAndDetail()
    {
        await WaitFor("== LoginPage");
        await Touch("tab ItemsPage");
        await WaitFor("row: Second item");
        await Touch("tap Add");
        await WaitFor("(off) button Save");
        // The first and second entries fill the new item, which the list then shows joined as "Cam
        // - Door".
        await Touch("type 1 Cam");
        await Touch("type 2 Door");
        await Touch("tap Save");
        await WaitFor("row: Cam - Door");
        await Touch("tap Second item");
        await WaitFor("label: Second item");
    }

    [Fact]
    public async Task AboutOpensTheQuickstart()
    {
        await WaitFor("== LoginPage");
        await Touch("tab AboutPage");
        await WaitFor("== AboutPage");
        await Touch("tap Learn");
        // A short fixed delay gives the browser call time to be recorded before the last opened
        // address is read.
        await Task.Delay(300);
        Assert.Equal("https://aka.ms/xamarin-quickstart", Browser.Opened.Last().ToString());
    }
}
