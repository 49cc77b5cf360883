/*
 * Registers MockDataStore with DependencyService before setting AppShell as the main page, so view
 * models built from the shell can find the store.
 */
using androidcctv.Services;
using Xamarin.Forms;

namespace androidcctv
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            DependencyService.Register<MockDataStore>();
            MainPage = new AppShell();
        }
    }
}
