/*
 * New-item page code-behind: it loads its XAML and binds a new NewItemViewModel.
 */
using androidcctv.ViewModels;
using Xamarin.Forms;

namespace androidcctv.Views
{
    public partial class NewItemPage : ContentPage
    {
        public NewItemPage()
        {
            InitializeComponent();
            BindingContext = new NewItemViewModel();
        }
    }
}
