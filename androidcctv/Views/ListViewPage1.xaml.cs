/*
 * Browses the device's folders, starting from the path stored under "FilePath" in the application
 * properties, and lists subfolders first and then files as ListItemModel rows. folderpath is the
 * shared state: showFilsFolders moves it up a level or into a named child and rebuilds Items, and
 * deleteFilsFolder removes one entry inside it and rebuilds the same list. Tapping a row whose
 * name ends in "jpg" stores its full path under "ImagePath" and opens ViewDetailPage. Any other
 * tap is treated as a step into a folder.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.Net.Http;



namespace androidcctv.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListViewPage1 : ContentPage
    {
        public ObservableCollection<ListItemModel> Items { get; set; }
        /// <summary>
        /// Empty means the browser has no current folder yet, so the next showFilsFolders call
        /// loads the root from the application properties.
        /// </summary>
        public string folderpath = "";

        public ListViewPage1()
        {
            InitializeComponent();
            // Binds the XAML to the page itself, so bindings such as Textbox1 resolve to this
            // page's properties.
            this.BindingContext = this;

            // Must be created before the first listing, because showFilsFolders clears and fills
            // this collection.
            Items = new ObservableCollection<ListItemModel>();
            showFilsFolders("");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // An empty selection keeps the current folderpath, so returning from the detail page
            // lists the same folder again.
            showFilsFolders("");
        }

        string _textbox;
        public string Textbox1
        {
            get { return _textbox; }
            set
            {
                if (_textbox != value)
                {
                    _textbox = value;
                    OnPropertyChanged("Textbox1");
                }
            }
        }

        public void showFilsFolders(string selected)
        {            

            if (folderpath == "")
            {
                // The properties indexer throws if "FilePath" was never stored.
                folderpath = Application.Current.Properties["FilePath"].ToString();
            }
            string[] directoryfiles;
            string[] picturefiles;

            if (selected == "../") // .. = level up 
            {
                // GetParent returns null at the filesystem root, so "../" at the root leaves
                // folderpath unchanged.
                var parent = Directory.GetParent(folderpath);
                if (parent != null)
                {
                    folderpath = parent.FullName;
                }
            }
            else if (selected != "")
            {
                // A name that is not an existing subfolder leaves folderpath as it is, and the
                // current folder is simply listed again.
                if (Directory.Exists(Path.Combine(folderpath, selected)))
                {
                    folderpath = Path.Combine(folderpath, selected);
                }
                else
                {
                }
            }

            try
            {
                directoryfiles = Directory.GetDirectories(folderpath);
                Textbox1 = folderpath;
            }
            catch(Exception e)
            { 
                // On failure, browsing resets to the root path and the path box shows the
                // exception text.
                folderpath = Application.Current.Properties["FilePath"].ToString();
                directoryfiles = null;
                Textbox1 = e.ToString();
            }



            Items.Clear();

            if (directoryfiles != null)
            {
                foreach (var dfile in directoryfiles)
                {
                    // Splits on '/' only, matching Android paths; "/a/b/cam1" gives "cam1". An empty
                    // ImagePath marks a folder row and shows no preview.
                    Items.Add(new ListItemModel { ItemText = dfile.Split('/').Last().Trim(), ImagePath = "" });
                }
            }
            else
            {
                // Inserts a placeholder row "Null" where the folder rows would be.
                Items.Add(new ListItemModel { ItemText = "Null", ImagePath = "" });
            }

            // Lists files from folderpath as it stands now, which after a failure is the root path
            // again.
            picturefiles = Directory.GetFiles(folderpath);

            if (picturefiles != null)
            {
                foreach (var file in picturefiles)
                {
                    // Files keep their full path in ImagePath, so the row can show a preview.
                    Items.Add(new ListItemModel { ItemText = file.Split('/').Last().Trim(), ImagePath = file });
                }
            }
            else
            {
                Items.Add(new ListItemModel { ItemText = "Null", ImagePath = "" });
            }


            MyListView.ItemsSource = Items;
        }

        public void deleteFilsFolder(string selected)
        {
            string[] directoryfiles;
            string[] picturefiles;

            // "../" and an empty name never delete anything; either way the current folder is
            // listed again.
            if (selected != "" && selected != "../")
            {
                if (Directory.Exists(Path.Combine(folderpath, selected)))
                {
                    // The true argument deletes the folder together with everything inside it.
                    Directory.Delete(Path.Combine(folderpath, selected), true);
                }
                else
                {
                    // Any name that is not a folder is deleted as a file.
                    File.Delete(Path.Combine(folderpath, selected));
                }
            }

            directoryfiles = Directory.GetDirectories(folderpath);
            Textbox1 = folderpath;
            Items.Clear();

            if(directoryfiles != null)
            {            
              foreach (var dfile in directoryfiles)
              {
                   Items.Add(new ListItemModel { ItemText = dfile.Split('/').Last().Trim(), ImagePath = "" });
              }
            }
            else
            {
                Items.Add(new ListItemModel { ItemText = "null", ImagePath = "" });
            }
         
            
            picturefiles = Directory.GetFiles(folderpath);
   
            if (picturefiles != null)
            {
                foreach (var file in picturefiles)
                {
                    Items.Add(new ListItemModel { ItemText = file.Split('/').Last().Trim(), ImagePath = file });
                }
            }
            else
            {
                Items.Add(new ListItemModel { ItemText = "Null", ImagePath = "" });
            }
            MyListView.ItemsSource = Items;
        }


        /// <summary>
        /// Async void because it is an event handler.
        /// </summary>
        async public void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }

            var selectedItem = e.Item as ListItemModel;
            if (selectedItem == null)
            {
                return;
            }

            var selectedText = selectedItem.ItemText;

            var imagePath = Path.Combine(folderpath, selectedText);
            // Splits the full path on '.', so "/dcim/cam1/shot.jpg" gives "jpg". The test is
            // case-sensitive, so "JPG" goes the folder route.
            var splitResult = imagePath.Split('.');
            var lastGroup = splitResult.Last().Trim();


            if (lastGroup == "jpg")
            {
                // ViewDetailPage receives the image through this shared property, not through a
                // navigation parameter.
                Application.Current.Properties["ImagePath"] = imagePath;
                await Shell.Current.GoToAsync("ViewDetailPage");
            }
            else
            {
                showFilsFolders(selectedText);
            }

            ((ListView)sender).SelectedItem = null;
        }

        void DeleteButton_Clicked(object sender, EventArgs e)
        {
            // CommandParameter is expected to hold the tapped row's ListItemModel. Any other value
            // makes this null and nothing is deleted.
            var selectedItem = ((sender as Button)?.CommandParameter as ListItemModel)?.ItemText;

            if (selectedItem == null)
                return;

            var selectedString = selectedItem.Trim();
            deleteFilsFolder(selectedString);
        }

        void ParentDirectory(System.Object sender, System.EventArgs e)
        {
            showFilsFolders("../");
        }
    }
}
