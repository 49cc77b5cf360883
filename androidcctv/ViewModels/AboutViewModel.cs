/*
 * Supplies the About page's title and a command that opens a fixed web page in the system browser.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace androidcctv.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        public AboutViewModel()
        {
            Title = "About";
            // The command's lambda awaits the browser call.
            OpenWebCommand = new Command(async () => await Browser.OpenAsync("https://aka.ms/xamarin-quickstart"));
        }

        public ICommand OpenWebCommand { get; }
    }
}
