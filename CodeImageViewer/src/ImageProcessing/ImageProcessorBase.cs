/*
 * Base of the image filters: Name is the menu caption and Process applies the filter to an image,
 * usually to its current layer.
 */
using CodeImageViewer.Model;
using CodeImageViewer.ViewModel;

namespace CodeImageViewer.ImageProcessing
{
    public abstract class ImageProcessorBase : BindableObjectBase
    {
        public abstract string Name { get; }

        public abstract void Process(EditedImage image);
    }
}
