/*
 * An image made of layers, drawn bottom (index 0) to top. Width and Height are the largest layer
 * size in pixels, and Image composes the visible layers into one bitmap on each read. Any change
 * to the layer list or to a layer's picture or visibility raises "Image", "Width", "Height" and
 * "ImageProperties"; a layer's "Name" is forwarded as it is.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace CodeImageViewer.Model
{
    public class EditedImage : INotifyPropertyChanged
    {
        private ObservableCollection<ImageLayer> layers = new ObservableCollection<ImageLayer>();
        private ImageLayer currentLayer;

        public event PropertyChangedEventHandler PropertyChanged;

        public EditedImage()
        {
            layers.CollectionChanged += layers_CollectionChanged;
        }

        public ObservableCollection<ImageLayer> Layers
        {
            get { return layers; }
        }

        /// <summary>
        /// Null while the image has no layers.
        /// </summary>
        public ImageLayer CurrentLayer
        {
            get { return currentLayer; }
            set
            {
                currentLayer = value;
                OnPropertyChanged("CurrentLayer");
            }
        }

        public int Width
        {
            get { return layers.Where(layer => layer.Image != null).Select(layer => layer.Image.PixelWidth).DefaultIfEmpty().Max(); }
        }

        public int Height
        {
            get { return layers.Where(layer => layer.Image != null).Select(layer => layer.Image.PixelHeight).DefaultIfEmpty().Max(); }
        }

        /// <summary>
        /// The visible layers drawn over each other at their own size, or null without layers.
        /// </summary>
        public BitmapSource Image
        {
            get
            {
                if (layers.Count == 0)
                {
                    return null;
                }
                return ImageHelper.CreateRenderTarget(Width, Height, (visual, context) =>
                {
                    foreach (ImageLayer layer in layers.Where(layer => layer.Visible && layer.Image != null))
                    {
                        context.DrawImage(layer.Image, new Rect(0, 0, layer.Image.PixelWidth, layer.Image.PixelHeight));
                    }
                });
            }
        }

        /// <summary>
        /// Scale factor between image pixels and the canvas; always 1.
        /// </summary>
        public int Zoom { get; } = 1;

        /// <summary>
        /// Path of the opened file, or an empty string.
        /// </summary>
        public string FullName { get; set; } = string.Empty;

        /// <summary>
        /// A heading and the size, pixel format and resolution of the base layer, the last three
        /// inside a &lt;property&gt; tag.
        /// </summary>
        public string ImageProperties
        {
            get
            {
                BitmapSource image = layers.Count > 0 ? layers[0].Image : null;
                if (image == null)
                {
                    return "Image Properties\r\n<property></property>\r\n";
                }
                return string.Format("Image Properties\r\n<property>Width: {0} pixels\r\nHeight: {1} pixels\r\nFormat: {2}\r\nResolution: {3} x {4} dpi</property>\r\n",
                    image.PixelWidth, image.PixelHeight, image.Format, image.DpiX, image.DpiY);
            }
        }

        /// <summary>
        /// Appends a visible blank layer named after the new layer count, e.g. "Layer 2" on a
        /// one-layer image, and makes it current.
        /// </summary>
        public void AddLayer()
        {
            var layer = new ImageLayer()
            {
                Name = "Layer " + (layers.Count + 1),
                Visible = true,
                Image = ImageHelper.CreateRenderTarget(Width, Height, (visual, context) => { })
            };
            layers.Add(layer);
            CurrentLayer = layer;
        }

        /// <summary>
        /// Removes the current layer and makes the last remaining one current.
        /// </summary>
        public void RemoveLayer()
        {
            layers.Remove(currentLayer);
            CurrentLayer = layers.LastOrDefault();
        }

        /// <summary>
        /// Moves the current layer to newIndex, kept within the list: -1 gives 0 and Count gives
        /// Count - 1.
        /// </summary>
        public void MoveCurrentLayer(int newIndex)
        {
            newIndex = Math.Min(Math.Max(newIndex, 0), layers.Count - 1);
            layers.Move(layers.IndexOf(currentLayer), newIndex);
        }

        /// <summary>
        /// Scales every layer to size.X by size.Y pixels.
        /// </summary>
        public void Resize(Point size)
        {
            foreach (ImageLayer layer in layers)
            {
                BitmapSource source = layer.Image;
                layer.Image = ImageHelper.CreateRenderTarget((int)size.X, (int)size.Y, (visual, context) =>
                {
                    context.DrawImage(source, new Rect(0, 0, size.X, size.Y));
                });
            }
        }

        public void CloseImage()
        {
            foreach (ImageLayer layer in layers)
            {
                layer.PropertyChanged -= layer_PropertyChanged;
            }
            layers.Clear();
            CurrentLayer = null;
        }

        private void layers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (ImageLayer layer in e.OldItems)
                {
                    layer.PropertyChanged -= layer_PropertyChanged;
                }
            }
            if (e.NewItems != null)
            {
                foreach (ImageLayer layer in e.NewItems)
                {
                    layer.PropertyChanged += layer_PropertyChanged;
                }
            }
            OnImageChanged();
        }

        private void layer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // "Image" is raised by OnImageChanged, so only the other names are forwarded here.
            if (e.PropertyName != "Image")
            {
                OnPropertyChanged(e.PropertyName);
            }
            if (e.PropertyName != "Name")
            {
                OnImageChanged();
            }
        }

        private void OnImageChanged()
        {
            OnPropertyChanged("Image");
            OnPropertyChanged("Width");
            OnPropertyChanged("Height");
            OnPropertyChanged("ImageProperties");
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
