/*
 * Holds one row of the file list: a display name and an image path. Each setter assigns and raises
 * a property-changed notification only when the new value differs, so bound list cells refresh.
 */
using Xamarin.Forms;


namespace androidcctv.Views
{
    public class ListItemModel : ContentPage
    {
        string _itemText;
        public string ItemText
        {

            get { return _itemText; }

            set
            {
                if (_itemText != value)

                {
                    _itemText = value;
                    OnPropertyChanged("ItemText");
                }
            }
        }

        string _imagePath;
        public string ImagePath
        {
            get { return _imagePath; }


            set
            {
                if (_imagePath != value)

                {
                    _imagePath = value;

                    OnPropertyChanged("ImagePath");
                }
            }
        }
    }
}
