/*
 * The tools offered for the canvas, the one in use, and the fore and back colours with the pens
 * drawn from them.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;
using CodeImageViewer.Tools;

namespace CodeImageViewer.ViewModel
{
    /// <summary>
    /// Keeps the canvas tools, the tool in use, and the fore and back colours, raising change
    /// notices so bindings refresh. Each colour setter also notifies its pen, which is rebuilt from
    /// that colour on every read.
    /// </summary>
    public class ToolboxViewModel : BindableObjectBase
    {
        private Color backColor;
        private Color foreColor;
        private ToolBase currentTool;

        public ToolboxViewModel()
        {
            // The list is built once with six tools. The property has no setter, so only its
            // contents can change.
            Tools = new ObservableCollection<ToolBase>()
            {
                new BrushTool(),
                new CircleTool(),
                new CropTool(),
                new MoveTool(),
                new ExpandedMapTool(),
                new RenderingDefaultTool()
            };
        }

        public ObservableCollection<ToolBase> Tools { get; }

        public ToolBase CurrentTool
        {
            get { return currentTool; }
            set
            {
                currentTool = value;
                // Raised on every set, even when the same tool is assigned again.
                OnPropertyChanged("CurrentTool");
            }
        }

        public Color BackColor
        {
            get { return backColor; }
            set
            {
                backColor = value;
                OnPropertyChanged("BackColor");
                // BackPen has no field, so without this notice its bindings would keep the old
                // colour.
                OnPropertyChanged("BackPen");
            }
        }

        public Color ForeColor
        {
            get { return foreColor; }
            set
            {
                foreColor = value;
                OnPropertyChanged("ForeColor");
                OnPropertyChanged("ForePen");
            }
        }

        public Pen ForePen
        {
            // Each read makes a new pen, one unit wide.
            get { return new Pen(new SolidColorBrush(ForeColor), 1); }
        }

        public Pen BackPen
        {
            get { return new Pen(new SolidColorBrush(BackColor), 1); }
        }
    }
}
