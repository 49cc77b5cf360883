using System.Threading.Tasks;
using androidcctv.ViewModels;
using Xamarin.Forms;
using Xunit;

public class ItemsTests
{
    [Fact]
    public async Task SaveIsOffWhileTextOrDescriptionIsEmpty()
    {
        Phone.Start();
        await Device.InvokeOnMainThreadAsync(() =>
        {
            var model = new NewItemViewModel();
            Assert.False(model.SaveCommand.CanExecute(null));
            model.Text = "Camera";
            Assert.False(model.SaveCommand.CanExecute(null));
            model.Description = "front door";
            Assert.True(model.SaveCommand.CanExecute(null));
        });
    }
}
