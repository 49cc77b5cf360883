/*
 * Launcher activity: it initializes Xamarin.Essentials and Xamarin.Forms, registers
 * NotificationService, creates the Download/cctv folder in public storage and passes its path to
 * the new App under the FilePath property before loading the app.
 */
using Android.App;
using Android.OS;
using Xamarin.Forms;

namespace androidcctv.Droid
{
    [Activity(Label = "androidcctv", MainLauncher = true)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            // Both Init calls must come before new App, because App's constructor runs
            // InitializeComponent and DependencyService registration.
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            DependencyService.Register<NotificationService>();

            // The saved-pictures page starts in the folder that NotificationService.SaveToGallery writes to.
            var folderPath = System.IO.Path.Combine(Android.OS.Environment
                .GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath, "cctv");
            System.IO.Directory.CreateDirectory(folderPath);
            var app = new App();
            app.Properties["FilePath"] = folderPath;
            LoadApplication(app);
        }
    }
}
