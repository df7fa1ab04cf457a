/*
 * Base view model for the image viewer. It declares the bindable collections and image-handling
 * operations as virtual members, each with a fixed default that a derived view model replaces.
 * Until overridden, every property getter builds a new empty object on each read. Every setter
 * stores nothing and only raises a change notification under the property's name. The methods
 * either do nothing or return a constant, so a caller of this base type sees no images, no file
 * paths and no change to application state.
 */
using CodeImageViewer.ImageProcessing;
using CodeImageViewer.Model;
using System.IO;
using System.Windows;

namespace CodeImageViewer.ViewModel
{
    /// <summary>
    /// Derives from BindableObjectBase, whose OnPropertyChanged every setter here uses.
    /// </summary>
    public class BindableImageViewModel : BindableObjectBase
    {
        /// <summary>
        /// Each read returns a new ToolboxViewModel, so two reads never yield the same instance;
        /// setting only raises "Toolbox".
        /// </summary>
        public virtual ToolboxViewModel Toolbox { get => new ToolboxViewModel(); set => OnPropertyChanged("Toolbox"); }

        #region ImageProcessors
        public virtual System.Collections.ObjectModel.ObservableCollection<ImageProcessorBase> ImageProcessors
        {
            // A fresh empty collection is built per read, so items added to a returned collection
            // are not seen by the next read.
            get => new System.Collections.ObjectModel.ObservableCollection<ImageProcessorBase>();
            set => OnPropertyChanged("ImageProcessors");
        }
        #endregion ImageProcessors

        #region ImageProperties

        public virtual System.Collections.ObjectModel.ObservableCollection<ImagePropertiesViewModel> ImageProperties
        {
            // Same pattern as ImageProcessors: the getter returns a new empty collection and the
            // setter only raises "ImageProperties".
            get => new System.Collections.ObjectModel.ObservableCollection<ImagePropertiesViewModel>();
            set => OnPropertyChanged("ImageProperties");
        }

        #endregion ImageProperties

        #region Canvases

        public virtual System.Collections.ObjectModel.ObservableCollection<CanvasViewModel> Canvases
        {
            get => new System.Collections.ObjectModel.ObservableCollection<CanvasViewModel>();
            set => OnPropertyChanged("Canvases");
        }

        public virtual CanvasViewModel CurrentCanvas
        {
            // The default canvas wraps a newly created EditedImage, so it is never null, unlike
            // the null returned by OpenDefaultFile.
            get => new CanvasViewModel(new EditedImage());
            set => OnPropertyChanged("CurrentCanvas");
        }

        #endregion Canvases

        /// <summary>
        /// Static, so it is shared by all instances; the getter builds a new Cyotek control on each
        /// read and the setter discards the value.
        /// </summary>
        public static Cyotek.Windows.Forms.VirtualScrollableControl VScrollMemory
        {
            get
            {
                return new Cyotek.Windows.Forms.VirtualScrollableControl();
            }
            set
            {
            }
        }

        public BindableImageViewModel()
        {
        }

        #region CreateNewImage

        public virtual void New()
        {
        }

        #endregion CreateNewImage

        #region SetClosingImage

        /// <summary>
        /// Sets properties for a window which does not own the image box to be closed by Windows when the main window closes.
        /// </summary>
        /// <param name="extraProp">Property of a window that avoids being closed when the main parent window closes.</param>
        /// <returns></returns>
        public virtual bool SetClosingWindow(Window extraProp)
        {
            return true;
        }

        #endregion SetClosingImage

        #region OpenPgmFile

        public virtual CanvasViewModel OpenDefaultFile(string defFilePath)
        {
            // The default result is null, so callers must check it before using the canvas.
            return null;
        }

        #endregion OpenPgmFile

        #region OpenImage

        public virtual string Open()
        {
            // An empty string here means no file was opened.
            return string.Empty;
        }

        #endregion OpenImage

        #region SaveImage

        public virtual bool Save()
        {
            return true;
        }

        #endregion SaveImage

        #region SaveAs

        /// <summary>
        /// The default reports the save-as as not done, while Save and TrySave default to true.
        /// </summary>
        public virtual bool SaveAs(string fileOpenAs)
        {
            return false;
        }

        #endregion SaveAs

        #region TrySave

        public virtual bool TrySave(CanvasViewModel canvas)
        {
            return true;
        }

        #endregion TrySave

        #region CloseImage

        public virtual void Close(CanvasViewModel canvas)
        {
        }

        #endregion CloseImage

        #region CloseApplication

        public virtual void CurrentAppClosing()
        {
            return;
        }

        public virtual bool BeforeClosing()
        {
            return true;
        }

        #endregion CloseApplication



        #region MaintainState

        public virtual bool AnyImageExists()
        {
            // With no override the application state reads as having no image open.
            return false;
        }

        #endregion MaintainState

        #region ImagePropertiesMethods

        public virtual void CreateImageProperties(EditedImage image, FileInfo fileInfo)
        {
            // Raises "ImageProperties" only; neither the image nor the file info is read.
            OnPropertyChanged("ImageProperties");
        }

        #endregion ImagePropertiesMethods

        #region ImageProcessing

        public virtual void ProcessImage(ImageProcessorBase processor)
        {
        }

        #endregion ImageProcessing

        #region PaletteMethods

        public virtual void UpdateLayersPalette()
        {
        }

        #endregion PaletteMethods

        #region ImageUtilityMethods

        public virtual string GetImageFileProperties(FileInfo info)
        {
            // The default produces no file description text for any input, including null.
            return string.Empty;
        }
        #endregion ImageUtilityMethods

        #region SwitchingViewMode

        public virtual bool SwitchMode()
        {
            // The default reports true whatever the current state.
            return true;
        }

        #endregion SwitchingViewMode
    }
}
