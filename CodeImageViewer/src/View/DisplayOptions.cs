/*
 * What a histogram shows. Histogram starts every instance with DisplayBoth: the chart together
 * with its statistics, as HistogramCtrl shows them.
 */
namespace CodeImageViewer.View
{
    public enum DisplayOptions
    {
        DisplayBoth
    }
}
