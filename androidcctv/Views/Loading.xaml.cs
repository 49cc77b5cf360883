using Xamarin.Forms;
using System.Threading.Tasks;

namespace androidcctv.Views
{
    public partial class Loading : ContentPage
    {
        /// <summary>
        /// The two-second timer starts at construction, not on appearing; the absolute "//" route
        /// then replaces this page.
        /// </summary>
        public Loading()
        {
            InitializeComponent();

            // Delay explicitly and wait for the result using ContinueWith
            Task.Delay(2000).ContinueWith(_ =>
            {
                // Ensure this runs on the main thread
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Navigate to the login page
                    Shell.Current.GoToAsync("//LoginPage");
                });
            });
        }
    }
}
