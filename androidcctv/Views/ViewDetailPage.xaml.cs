/*
 * Displays an image file chosen elsewhere. The constructor reads the path stored under the
 * "ImagePath" application property, and assigning FilePath loads that image and labels it with the
 * path's last segment. The back button returns to the previous Shell page.
 */
using androidcctv.Models;
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace androidcctv.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewDetailPage : ContentPage
    {

        private string _FilePath;
        public string FilePath
        {
            get { return _FilePath; }
            set
            {
                _FilePath = value;
                LoadImage(value);     
            }
        }

        private string _ImageLabel;
        public string ImageLabel2
        {
            get { return _ImageLabel; }
            set {

                _ImageLabel = value;
                Textbox1.Text = _ImageLabel;
            }
        }
        public ViewDetailPage()
        {
            InitializeComponent();
            // This throws if no "ImagePath" key was saved before the page is created.
            FilePath = Application.Current.Properties["ImagePath"].ToString();
        }

        public void LoadImage(string filepath)
        {

            try
            {
                if (File.Exists(filepath))
                {
                    Imagex.Source = ImageSource.FromFile(filepath);
                }
                else
                {
                }
                // For example, "/data/cam1.jpg" gives the label "cam1.jpg", even when the file is
                // missing.
                string[] values = filepath.Split('/');

                string last = values.Last().Trim();
                Textbox1.Text = last;
            }
            catch (Exception e)
            {
                // Any failure, such as a null path, puts the full exception text in the label.
                Textbox1.Text = e.ToString();
            }

        }


        private async void BackButton_Clicked(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync("..");

        }
    }
}
