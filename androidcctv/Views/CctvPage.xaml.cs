/*
 * Loads the CCTV page's compiled XAML and binds it to a new CctvViewModel, one for each page
 * instance.
 */
using androidcctv.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace androidcctv.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CctvPage : ContentPage
    {
        public CctvPage()
        {
            InitializeComponent();
            BindingContext = new CctvViewModel();
        }
    }
}
