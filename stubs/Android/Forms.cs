// Stand-in for Xamarin.Forms.Platform.Android and the system's activity launcher: runs Xamarin.Forms
// headless on .NET, with one main-thread dispatcher in place of Android's looper and no renderers;
// the Device program shows the pages as text.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Android.App
{
    /// <summary>What Android does to start an app: create its launcher activity and call OnCreate on the main thread.</summary>
    public static class ActivityThread
    {
        public static Activity Main(Assembly assembly)
        {
            var type = assembly.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var activity = (Activity)Activator.CreateInstance(type);
            var created = new TaskCompletionSource<Activity>();
            MainThread.Instance.Post(_ =>
            {
                try { activity.PerformCreate(null); created.SetResult(activity); }
                catch (Exception e) { created.SetException(e); }
            }, null);
            return created.Task.Result;
        }
    }

    public partial class Activity
    {
        internal void PerformCreate(Android.OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);
    }
}

namespace Xamarin.Forms
{
    public static class Forms
    {
        static bool initialized;

        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
            if (initialized)
                return;
            initialized = true;
            Device.PlatformServices = new HeadlessPlatformServices();
            DependencyService.Register<ISystemResourcesProvider, HeadlessPlatformServices>();
            // Alerts are printed and answered with false at once, where Android shows a dialog and
            // waits for the user.
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Forms), Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine($"[alert] {alert.Title}: {alert.Message} [{alert.Cancel}]");
                alert.SetResult(false);
            });
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>Shows the application's main page, as the platform's renderer does.</summary>
        protected void LoadApplication(Application application)
        {
            if (application.MainPage is Shell shell)
            {
                void Show() => ((IShellContentController)shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
                shell.Navigated += (sender, e) => Show();
                Show();
            }
            // A renderer marks its page as shown; until then Xamarin.Forms holds back the page's alerts.
            application.MainPage.IsPlatformEnabled = true;
            ((IPageController)application.MainPage).SendAppearing();
        }
    }

    /// <summary>The phone's main thread: runs what is posted to it one at a time, and awaits on it come back to it.</summary>
    public class MainThread : SynchronizationContext
    {
        public static readonly MainThread Instance = new MainThread();
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;

        MainThread()
        {
            thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    try { action(); }
                    catch (Exception e) { Console.WriteLine("[main thread] " + e); }
                }
            }) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));
    }

    class HeadlessPlatformServices : IPlatformServices, ISystemResourcesProvider
    {
        public bool IsInvokeRequired => !MainThread.Instance.IsCurrent;
        public void BeginInvokeOnMainThread(Action action) => MainThread.Instance.Post(_ => action(), null);
        /// <summary>
        /// Throws, so any animation fails here; Android supplies a working ticker.
        /// </summary>
        public Ticker CreateTicker() => throw new NotSupportedException("no animations without renderers");
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        /// <summary>
        /// Both hashes throw here, where the Android platform computes them.
        /// </summary>
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        /// <summary>
        /// Always 14, whatever the named size or element type; Android gives different sizes for
        /// Micro, Small, Medium and Large.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        public Color GetNamedColor(string name) => Color.Default;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage();
        public void OpenUriAction(Uri uri) => throw new NotSupportedException();
        public void StartTimer(TimeSpan interval, Func<bool> callback) =>
            Task.Run(async () => { do await Task.Delay(interval); while (await Device.InvokeOnMainThreadAsync(callback)); });
        public string RuntimePlatform => Device.Android;
        public void QuitApplication() => System.Environment.Exit(0);
        /// <summary>
        /// An empty size request, since nothing is measured without native views.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>The app's image cache: a folder of the app's files.</summary>
    class IsolatedStorage : IIsolatedStorageFile
    {
        static string Full(string path) => Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, path);
        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult((DateTimeOffset)File.GetLastWriteTime(Full(path)));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
