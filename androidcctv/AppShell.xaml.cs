/*
 * Shell constructor registers the three detail and editing pages under their class names, so that
 * navigation such as Shell.GoToAsync can push them by that name.
 */
using androidcctv.Views;
using Xamarin.Forms;

namespace androidcctv
{
    public partial class AppShell : Xamarin.Forms.Shell
    {
        public AppShell()
        {
            InitializeComponent();
            Routing.RegisterRoute(nameof(ViewDetailPage), typeof(ViewDetailPage));
            Routing.RegisterRoute(nameof(ItemDetailPage), typeof(ItemDetailPage));
            Routing.RegisterRoute(nameof(NewItemPage), typeof(NewItemPage));
        }
    }
}
