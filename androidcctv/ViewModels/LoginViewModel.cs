/*
 * Sends the entered email to a relay web service and expects a reply of the form email:host:port,
 * where each part may be followed by markup beginning with '<'. On success it stores the three
 * parts in Application.Current.Properties, where the camera view model reads them, writes the
 * email to a JSON file in app data, and navigates to the camera page. Otherwise it shows a failure
 * text in the email field.
 */
using System;
using Xamarin.Forms;
using System.IO;
using Xamarin.Essentials;
using Newtonsoft.Json;
using System.Net;

namespace androidcctv.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        public Command LoginCommand { get; }

        private String loginButtonText;
        public LoginViewModel()
        {
            LoginCommand = new Command(OnLoginClicked);
            LoginButtonText = "Login";
        }
        public String _emailAddress;
        public string emailAddress
        {
            get { return _emailAddress; }
            set
            {
                if (_emailAddress != value)
                {
                    _emailAddress = value;
                    OnPropertyChanged(nameof(emailAddress));
                }
            }
        }
        public WebView _webView;
        public WebView webView
        {
            get { return _webView; }
            set
            {
                if (_webView != value)
                {
                    _webView = value;
                    OnPropertyChanged(nameof(webView));
                }
            }
        }
        /// <summary>
        /// Raises a change notification on every set, even when the value is unchanged.
        /// </summary>
        public String LoginButtonText
        {
            get { return loginButtonText; }
            set
            {
                loginButtonText = value;
                OnPropertyChanged(nameof(LoginButtonText));
            }
        }
        private async void OnLoginClicked(object obj)
        {
            // Disposed in the finally block on both the success and the WebException path.
            var wc = new WebClient();
            string result;
            try
            {
                // The email is URL-escaped, and a null email is sent as an empty value.
                result = await wc.DownloadStringTaskAsync("http://cctv-relay.example/ip/index.php?email=" +
                                       Uri.EscapeDataString(emailAddress ?? "") + "&side=client");
            }
            catch (WebException e)
            {
                await Application.Current.MainPage.DisplayAlert("Error", e.Message, "OK");
                return;
            }
            finally
            {
                wc.Dispose();
            }

            // The reply needs a ':' after position 0 and at least three ':'-separated parts. For
            // example, "name:host:9000<br>" gives email "name", ip "host" and port "9000".
            if (result.IndexOf(":") > 0 && result.Split(':').Length > 2)
            {
                // Splitting on '<' drops any trailing markup after each part, and Trim removes
                // surrounding whitespace.
                emailAddress = result.Split(':')[0].Split('<')[0].Trim();
                var ip = result.Split(':')[1].Split('<')[0].Trim();
                var Port = result.Split(':')[2].Split('<')[0].Trim();


                Application.Current.Properties["email"] = emailAddress;
                Application.Current.Properties["ip"] = ip;
                Application.Current.Properties["port"] = Port;

                // Get the file path for the JSON file in the app's local storage
                string filePath = Path.Combine(FileSystem.AppDataDirectory, "data001.json");
                // Write the JSON data to the file
                File.WriteAllText(filePath, JsonConvert.SerializeObject(emailAddress));

                LoginButtonText = "Loged in";
                await Shell.Current.GoToAsync("//CctvPage");
            }
            else
            {
                // The failure text goes into the bound email entry, so it replaces what the user
                // typed.
                emailAddress = "Cant LogIn Run Server with your email.";
            }
        }
    }
}
