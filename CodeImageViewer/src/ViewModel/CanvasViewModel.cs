/*
 * Stands for one open image: it holds the EditedImage, which is never null, and passes every
 * mouse press, move and release on the canvas to the toolbox's current tool. It also keeps the
 * selected area and rectangle that the canvas view hands over, and whether the selection canvas
 * should show, which is while the image has more than one layer.
 */
using System.Windows;
using System.Windows.Input;
using CodeImageViewer.Model;
using CodeImageViewer.Tools;

namespace CodeImageViewer.ViewModel
{
    public class CanvasViewModel : BindableImageViewModel
    {
        private readonly EditedImage editedImage;
        private ToolboxViewModel toolbox;
        private bool selectionCanvasVisible;
        private System.Drawing.RectangleF selectedArea;

        /// <summary>
        /// A null image is replaced by an empty one.
        /// </summary>
        public CanvasViewModel(EditedImage image)
        {
            editedImage = image ?? new EditedImage();
        }

        public EditedImage EditedImage
        {
            get { return editedImage; }
        }

        /// <summary>
        /// Created on first read and kept, so tools added to it stay.
        /// </summary>
        public override ToolboxViewModel Toolbox
        {
            get { return toolbox ?? (toolbox = new ToolboxViewModel()); }
            set
            {
                toolbox = value;
                OnPropertyChanged("Toolbox");
            }
        }

        public string FullName
        {
            get { return EditedImage.FullName; }
        }

        public bool Closing { get; set; }

        public bool IsChanged { get; set; }

        public Point AutoScrollPosition { get; }

        /// <summary>
        /// The rectangle last passed to SetRectangeToScreen.
        /// </summary>
        public System.Drawing.Rectangle RectangleToScreen { get; private set; }

        public bool SelectionCanvasVisible
        {
            get { return selectionCanvasVisible; }
            private set
            {
                selectionCanvasVisible = value;
                OnPropertyChanged("SelectionCanvasVisible");
            }
        }

        /// <summary>
        /// The area last selected on the canvas.
        /// </summary>
        public System.Drawing.RectangleF SelectedArea
        {
            get { return selectedArea; }
        }

        public void OnMouseDown(object sender, MouseButtonEventArgs e, Point position)
        {
            Toolbox.CurrentTool?.OnMouseDown(this, e, position);
        }

        public void OnMouseMove(object sender, MouseEventArgs e, Point position)
        {
            Toolbox.CurrentTool?.OnMouseMove(this, e, position);
        }

        public void OnMouseUp(object sender, MouseButtonEventArgs e, Point position)
        {
            Toolbox.CurrentTool?.OnMouseUp(this, e, position);
        }

        /// <summary>
        /// Keeps rectangle as RectangleToScreen and returns point moved by its location.
        /// </summary>
        public Point SetRectangeToScreen(System.Drawing.Rectangle rectangle, Point point)
        {
            RectangleToScreen = rectangle;
            return new Point(point.X + rectangle.X, point.Y + rectangle.Y);
        }

        public void SetSelectionCanvasVisible()
        {
            CheckSelectionCanvasVisibility();
        }

        public void CheckSelectionCanvasVisibility()
        {
            SelectionCanvasVisible = EditedImage.Layers.Count > 1;
        }

        /// <summary>
        /// Keeps the selected area and, with the rendering tool current, starts that tool's
        /// selection on it.
        /// </summary>
        public void StartSeletionPanel(System.Drawing.RectangleF rect)
        {
            selectedArea = rect;
            (Toolbox.CurrentTool as RenderingDefaultTool)?.SetNoneMouseHandlingMode(this, rect);
        }
    }
}
