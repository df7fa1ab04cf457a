/*
 * Base of every canvas tool. The toolbox shows a tool by its Icon, and the canvas view model
 * forwards each mouse press, move and release to the current tool; a tool overrides only the
 * events it uses.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using CodeImageViewer.ViewModel;
using CodeImageViewer.ViewModel.Hitmaps;

namespace CodeImageViewer
{
    public abstract class ToolBase : BindableObjectBase, ICanvasCallback
    {
        public abstract BitmapSource Icon { get; }

        public virtual void OnMouseDown(CanvasViewModel sender, MouseButtonEventArgs e, Point position)
        {
        }

        public virtual void OnMouseMove(CanvasViewModel sender, MouseEventArgs e, Point position)
        {
        }

        public virtual void OnMouseUp(CanvasViewModel sender, MouseButtonEventArgs e, Point position)
        {
        }
    }
}
