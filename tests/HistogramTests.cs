using System.Collections.Generic;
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
        /// <summary>
        /// Unsorted bytes, and a 64x64 gradient (x + y) in scan order, with their minimum, median,
        /// maximum, mean and population standard deviation.
        /// </summary>
        public static IEnumerable<object[]> Pictures => new[]
        {
            new object[] { new byte[] { 60, 20, 40, 10, 30, 40, 20, 40 }, 10, 30, 60, 32.5, 14.79 },
            new object[] { Enumerable.Range(0, 64 * 64).Select(i => (byte)(i % 64 + i / 64)).ToArray(), 0, 63, 126, 63.0, 26.12 },
        };

        [Fact]
        public void ToHistogramCountsEachValue()
        {
            byte[] data = { 3, 1, 3, 200, 3 };

            var counts = data.Select(b => (int)b).ToHistogram();

            Assert.Equal(new[] { 1, 3, 200 }, counts.Keys);
            Assert.Equal(new[] { 1, 3, 1 }, counts.Values);
        }

        [Theory]
        [MemberData(nameof(Pictures))]
        public void HistogramOfImageBytesGivesItsStatistics(byte[] imageData, int min, int median, int max, double mean, double stdDev)
        {
            var histogram = new Histogram(ref imageData, new Histogram());

            Assert.Equal(min, histogram.Min);
            Assert.Equal(median, histogram.Median);
            Assert.Equal(max, histogram.Max);
            Assert.Equal(mean, histogram.Mean);
            Assert.Equal(stdDev, histogram.StdDev, 2);
        }

        [Fact]
        public void PictureWithAWhiteBackgroundGetsAChartAFewHundredPixelsHighWithItsWhiteBar()
        {
            // 640x480, 90% white, the rest a gray ramp
            byte[] imageData = Enumerable.Range(0, 640 * 480).Select(i => i % 10 == 0 ? (byte)(i % 200) : (byte)255).ToArray();

            var histogram = new Histogram(ref imageData, new Histogram());

            var chart = histogram.HistogramBitmap;
            Assert.InRange(chart.Height, 300, 400);
            // The white bar sits at leftPad (50) plus 255, as the smallest value is 0
            Assert.Contains(Enumerable.Range(0, chart.Height), y => chart.GetPixel(50 + 255, y).ToArgb() != System.Drawing.Color.White.ToArgb());
        }
    }
}
