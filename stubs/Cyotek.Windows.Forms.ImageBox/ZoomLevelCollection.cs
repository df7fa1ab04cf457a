// Stand-in for the Cyotek ImageBox library: the zoom levels an ImageBox steps through.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Cyotek.Windows.Forms
{
    /// <summary>
    /// Zoom levels in percent, ascending and without repeats. An <see cref="ImageBox"/> steps
    /// through them and never zooms beyond the highest.
    /// </summary>
    public class ZoomLevelCollection : ReadOnlyCollection<int>
    {
        public ZoomLevelCollection(IEnumerable<int> levels)
            : base(levels.Distinct().OrderBy(level => level).ToList())
        {
        }
    }
}
