/*
 * Window type of the region-selection window field that ExpandedMapView and ExpandedMapCtrl
 * declare; neither assigns it, so it has no content of its own.
 */
using System.Windows;

namespace CodeImageViewer.View.HistogramCtrl
{
    public class SelectRegionCtrl : Window
    {
    }
}
