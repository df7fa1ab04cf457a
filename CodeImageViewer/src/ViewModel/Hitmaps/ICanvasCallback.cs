/*
 * The calls a canvas view model makes on a tool for each pointer hit on the canvas.
 */
using System.Windows;
using System.Windows.Input;

namespace CodeImageViewer.ViewModel.Hitmaps
{
    public interface ICanvasCallback
    {
        void OnMouseDown(CanvasViewModel sender, MouseButtonEventArgs e, Point position);

        void OnMouseMove(CanvasViewModel sender, MouseEventArgs e, Point position);

        void OnMouseUp(CanvasViewModel sender, MouseButtonEventArgs e, Point position);
    }
}
