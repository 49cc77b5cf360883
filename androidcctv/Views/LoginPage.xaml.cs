/*
 * Sets up the login screen: it binds a LoginViewModel, shows a banner web page and downloads a
 * reply whose dash-separated parts give a banner link and an image address. It fills the email
 * field from a JSON file in app data and clears saved login properties. IsWebUri limits both the
 * banner image and the button's link to absolute http or https addresses.
 */
using androidcctv.ViewModels;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace androidcctv.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public string links;
        public string images;
        public LoginPage()
        {
            InitializeComponent();
            LoginViewModel model = new LoginViewModel();
            BindingContext = model;

            webView.Source = new UrlWebViewSource()
            {
                Url = "http://www.vendor.example/ip/ads",
            };
            WebClient wc = new WebClient();
            // This blocks the constructor until the download finishes; a network failure leaves
            // the banner empty.
            string page = "";
            try
            {
                page = wc.DownloadString("http://vendor.example/ip/ads");
            }
            catch (WebException)
            {
            }
            
            // Only the text before the first '<' of each part is kept, so a reply "a-b<br>" gives
            // links "a" and images "b". An empty reply gives links "" and images null.
            string[] parts = page.Split('-');
            links = parts[0].Split('<')[0].Trim();
            images = parts.Length > 1 ? parts[1].Split('<')[0].Trim() : null;

            if (IsWebUri(images, out Uri imageUri))
            {
                LinkImage.Source = ImageSource.FromUri(imageUri);
            }

            string path = System.IO.Path.Combine(FileSystem.AppDataDirectory, "data001.json");
            if (File.Exists (path))
            {
                string context = File.ReadAllText(path);
                // The file holds a single JSON string, which is the email itself.
                var email = JsonConvert.DeserializeObject<string>(context);
                // 불러온 이메일을 보여준다.
                emailLogcontrol.Text = email;
                // Only the "email" key is checked, but ip and port are removed along with it.
                if (Application.Current.Properties.ContainsKey("email"))
                {
                    Application.Current.Properties.Remove("email");
                    Application.Current.Properties.Remove("ip");
                    Application.Current.Properties.Remove("port");
                }
            }
            // 포커스를 없애서 자동로그인을 방지한다.
            emailLogcontrol.Unfocus();
        }
        
        void OnImageButtonClicked(object sender, EventArgs e)
        {
            // With no valid link, for example after a failed download, the tap does nothing.
            if (!IsWebUri(links, out Uri linkUri))
            {
                return;
            }
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Browser.OpenAsync(linkUri, BrowserLaunchMode.SystemPreferred);
            });
        }

        private static bool IsWebUri(string value, out Uri uri)
        {
            return Uri.TryCreate(value, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
    }
}
