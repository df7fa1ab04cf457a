using System.Linq;
using CodeImageViewer.Tools;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The histogram job: HistogramCtrl builds a Tools.Histogram from the gray bytes of an image and
    /// shows its chart and statistics.
    /// </summary>
    public class HistogramTests
    {
        [Fact]
        public void ToHistogramCountsEachValue()
        {
            byte[] data = { 3, 1, 3, 200, 3 };

            var counts = data.Select(b => (int)b).ToHistogram();

            Assert.Equal(new[] { 1, 3, 200 }, counts.Keys);
            Assert.Equal(new[] { 1, 3, 1 }, counts.Values);
        }

        [Fact]
        public void HistogramOfImageBytesGivesMaxMeanAndChart()
        {
            byte[] imageData = { 10, 20, 20, 30, 40, 40, 40, 60 };

            var histogram = new Histogram(ref imageData, new Histogram());

            Assert.Equal(60, histogram.Max);
            Assert.Equal(32.5, histogram.Mean);
            Assert.NotNull(histogram.HistogramBitmap);
        }
    }
}
