// Stand-in for the phone: starts the launcher activity (MainActivity) as Android would, shows the
// current page as text and takes touches typed on standard input:
//   tap N|TEXT, type N TEXT, toggle N, back, tab ROUTE, network wifi|cellular|none, quit
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;

public static class Phone
{
    static readonly List<(string Text, Element Target, Action Touch)> targets = new List<(string, Element, Action)>();

    public static void Main()
    {
        Start();
        string last = null;
        // The screen is polled every 300 ms and printed only when its text changes, instead of
        // being redrawn on each change as Android's views are.
        Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
        {
            var screen = Screen();
            if (screen != last) Console.WriteLine(last = screen);
            return true;
        });
        string line;
        while ((line = Console.ReadLine()) != null && line != "quit")
        {
            var command = line;
            Device.BeginInvokeOnMainThread(() => Console.WriteLine(Touch(command)));
        }
    }

    public static void Start() => Android.App.ActivityThread.Main(typeof(androidcctv.Droid.MainActivity).Assembly);

    /// <summary>The current page as text; every element that takes a touch gets a number.</summary>
    public static string Screen()
    {
        targets.Clear();
        var shell = Shell.Current;
        var page = shell.CurrentPage ?? ((IShellContentController)shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
        var lines = new List<string> { $"== {page.GetType().Name} {page.Title} ==" };
        foreach (var item in page.ToolbarItems)
            lines.Add(Add("toolbar " + item.Text, item, () => ((IMenuItemController)item).Activate()));
        Show(page, lines);
        lines.Add("tabs: " + string.Join(" | ", shell.CurrentItem.Items.Select(s => s.CurrentItem.Route)));
        return string.Join(Environment.NewLine, lines);
    }

    static string Add(string text, Element target, Action touch)
    {
        targets.Add((text, target, touch));
        return $"[{targets.Count}] {text}";
    }

    static void Show(Element element, List<string> lines)
    {
        if (element is VisualElement visual && !visual.IsVisible) return;
        switch (element)
        {
            case Label label: lines.Add("label: " + label.Text); break;
            case Entry entry: lines.Add(Add($"entry ({entry.Placeholder}): {entry.Text}", entry, null)); break;
            case Editor editor: lines.Add(Add($"editor ({editor.Placeholder}): {editor.Text}", editor, null)); break;
            case Switch toggle: lines.Add(Add("switch: " + (toggle.IsToggled ? "on" : "off"), toggle, () => toggle.IsToggled = !toggle.IsToggled)); break;
            case Button button: lines.Add(Add((button.IsEnabled ? "" : "(off) ") + "button " + button.Text, button, () => ((IButtonController)button).SendClicked())); break;
            case ImageButton image: lines.Add(Add("image button: " + Source(image.Source), image, () => ((IButtonController)image).SendClicked())); break;
            case Image image: lines.Add("image: " + Source(image.Source)); break;
            case ListView list:
                for (int i = 0; i < list.TemplatedItems.Count; i++)
                {
                    var cell = list.TemplatedItems[i];
                    int index = i;
                    var row = new List<string>();
                    if (cell is TextCell text) row.Add(text.Text + " - " + text.Detail);
                    if (cell is ViewCell view) Show(view.View, row);
                    lines.Add(Add("row: " + string.Join(" | ", row), cell, () => list.NotifyRowTapped(index, cell)));
                }
                return;
        }
        foreach (var child in ((IElementController)element).LogicalChildren)
            Show(child, lines);
    }

    static string Source(ImageSource source)
    {
        switch (source)
        {
            case UriImageSource uri: return uri.Uri.ToString();
            case FileImageSource file: return "file " + file.File;
            case StreamImageSource stream: return $"picture of {stream.Stream(CancellationToken.None).Result.Length} bytes";
            default: return "none";
        }
    }

    /// <summary>Carries out one typed command on the current page.</summary>
    public static string Touch(string command)
    {
        Screen();
        var words = command.Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : "";
        var target = int.TryParse(rest.Split(' ')[0], out int n) && n >= 1 && n <= targets.Count
            ? targets[n - 1] : targets.FirstOrDefault(t => t.Touch != null && t.Text.Contains(rest));
        switch (words[0])
        {
            case "tap":
            case "toggle":
                target.Touch?.Invoke();
                break;
            case "type":
                ((InputView)target.Target).Text = rest.Split(' ', 2).ElementAtOrDefault(1);
                break;
            case "back":
                Shell.Current.SendBackButtonPressed();
                break;
            case "tab":
                Shell.Current.GoToAsync("//" + rest);
                break;
            case "network":
                Connectivity.NetworkAccess = rest == "none" ? NetworkAccess.None : NetworkAccess.Internet;
                Connectivity.ConnectionProfiles = rest == "wifi" ? new[] { ConnectionProfile.WiFi } : new[] { ConnectionProfile.Cellular };
                break;
            default:
                return "unknown command: " + command;
        }
        return "> " + command;
    }
}
