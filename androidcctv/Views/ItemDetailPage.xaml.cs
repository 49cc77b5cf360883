/*
 * Item detail page code-behind: it loads its XAML and binds a fresh ItemDetailViewModel.
 */
using androidcctv.ViewModels;
using Xamarin.Forms;

namespace androidcctv.Views
{
    public partial class ItemDetailPage : ContentPage
    {
        public ItemDetailPage()
        {
            InitializeComponent();
            BindingContext = new ItemDetailViewModel();
        }
    }
}
