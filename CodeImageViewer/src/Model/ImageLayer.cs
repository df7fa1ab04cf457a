/*
 * One layer of an edited image: its picture, whether it is shown, its display name and the file
 * it came from. Image, Visible and Name raise PropertyChanged, which the owning EditedImage
 * forwards.
 */
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace CodeImageViewer.Model
{
    public class ImageLayer : INotifyPropertyChanged
    {
        private BitmapSource image;
        private bool visible;
        private string name = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        public BitmapSource Image
        {
            get { return image; }
            set
            {
                image = value;
                OnPropertyChanged("Image");
            }
        }

        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                OnPropertyChanged("Visible");
            }
        }

        /// <summary>
        /// "Layer 1" marks the base layer; the expanded map views also use "Layer 2", "Image
        /// selected histogram" and "Selected region histogram".
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Path of the file the layer's picture was loaded from, or an empty string.
        /// </summary>
        public string FullName { get; set; } = string.Empty;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
