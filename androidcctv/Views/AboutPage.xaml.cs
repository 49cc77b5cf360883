/*
 * Code-behind for the About page; it only loads the page's XAML.
 */
using Xamarin.Forms;

namespace androidcctv.Views
{
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            InitializeComponent();
        }
    }
}
