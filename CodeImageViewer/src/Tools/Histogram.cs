/*
 * Turns a sequence of byte values into per-value counts and draws those counts as a bar chart
 * bitmap. HistogramConvert supplies two chained extension methods: ToHistogram builds a sorted
 * value-to-count map, and ToBitmap renders that map with axis labels. Histogram's data constructor
 * copies the pixel bytes into lists, works out min, max, mean, median and spread, and then calls
 * CreateBinsFromCollectionData. That method builds the counts and the image once, and the
 * read-only properties expose the results afterwards.
 */
namespace CodeImageViewer.Tools
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;

    using CodeImageViewer.View;

    public static class HistogramConvert
    {
        /// <summary>
        /// Each distinct value becomes a key holding its number of occurrences, and keys stay in
        /// ascending order; for example, [3, 1, 3] gives {1: 1, 3: 2}, and an empty input gives an
        /// empty map.
        /// </summary>
        public static SortedDictionary<int, int> ToHistogram(this IEnumerable<int> nums)
        {
            var histogram = new SortedDictionary<int, int>();

            foreach (var num in nums)
            {
                if (!histogram.ContainsKey(num))
                {
                    histogram[num] = 1;
                }
                else
                {
                    histogram[num] += 1;
                }
            }

            return histogram;
        }

        /// <summary>
        /// Expects at least one entry, because Max and Min throw on an empty sequence;
        /// CreateBinsFromCollectionData only calls it when the count is above zero.
        /// </summary>
        public static Bitmap ToBitmap(this IEnumerable<KeyValuePair<int, int>> histogram, float heightScale = 3, int xLabelOffset = 12, int yLabelOffset = 4)
        {
            /* ------------------------ Get graph size values ----------------------- */

            // Padding
            var bottomPad = 5; // space between x-axis values and beginning of graph
            var leftPad = 50;  // space before first bar
            var rightPad = 50; // space after last bar

            // Bounds
            var maxX = histogram.Max(kvp => kvp.Key);
            var minX = histogram.Min(kvp => kvp.Key);
            // Each whole-number step in the key range is one pixel column, so the bars are one
            // pixel apart.
            var rangeX = maxX - minX;

            var maxY = histogram.Max(kvp => kvp.Value); // The amount of the most common data point
            // The tallest bar sets the image height; with maxY 10 and the default heightScale 3,
            // height is 30.
            var height = (int)Math.Ceiling(maxY * heightScale); // how tall the image should be
            // Create blank graph
            var bitmap = new Bitmap(rangeX + leftPad + rightPad, height + leftPad + bottomPad);
            var graphics = Graphics.FromImage(bitmap);

            graphics.Clear(Color.White);

            /* ---------------------------- Create graph ---------------------------- */
            var pen = new Pen(Color.Blue);

            foreach (var kvp in histogram)
            {
                // Bars are shifted so the smallest key sits at leftPad; with minX 90, key 100 is
                // drawn at x 60.
                var xPos = (kvp.Key - minX) + leftPad;
                // Each bar runs from its scaled count up to the baseline at height plus bottomPad,
                // because image y grows downward.
                graphics.DrawLine(pen, new PointF(xPos, height - (kvp.Value * heightScale) + bottomPad), new PointF(xPos, height + bottomPad));
            }

            var font = new Font("Arial", 6);
            var stringFormat = new StringFormat
            {
                Alignment = StringAlignment.Far,
            };

            // y labels
            for (var labelHeight = (int)((maxY - yLabelOffset) * heightScale); labelHeight >= 0; labelHeight -= 20 + 1)
            {
                // Each label shows the count that matches its pixel height, and the loop moves 21
                // pixels per step.
                graphics.DrawString(((int)(labelHeight / heightScale)).ToString(), font, Brushes.Black, leftPad - 5, (maxY * heightScale) - labelHeight - 6, stringFormat);
            }

            // x labels
            for (var labelNum = 0; labelNum < rangeX; labelNum++)
            {
                // With the default offset of 12, labels fall on labelNum 8, 28, 48 and so on, and
                // each label text is labelNum plus minX.
                if ((labelNum + xLabelOffset) % 20 != 0)
                {
                    continue;
                }

                var gx = Graphics.FromImage(bitmap);
                gx.TranslateTransform(labelNum - 6 + leftPad, height + 5 + bottomPad);
                // Rotating by 270 degrees makes the x labels read upward from the point where they
                // are anchored below the baseline.
                gx.RotateTransform(270);
                gx.DrawString((labelNum + minX).ToString(), font, Brushes.Black, 0, 0, stringFormat);
                gx.Dispose();
            }

            graphics.Dispose();
            pen.Dispose();
            font.Dispose();
            stringFormat.Dispose();
            return bitmap;
        }
    }

    /// <summary>
    /// Instances made with the data constructor hold statistics and a chart for one byte array. The
    /// parameterless constructor leaves the lists empty and the image null.
    /// </summary>
    public class Histogram
    {
        public bool num_binsB = false;
        public int num_bins = 0;
        public int Position { get; internal set; } = -1;

        internal readonly System.Drawing.Color Red = Color.FromArgb(192, 0, 0);
        internal readonly System.Drawing.Color Green = Color.FromArgb(0, 192, 0);
        internal readonly System.Drawing.Color Blue = Color.FromArgb(0, 0, 192);
        internal readonly System.Drawing.Color Gray = Color.FromArgb(127, 127, 127);
        
        internal int vert_Label_Decimals = 2;
        internal int hor_Label_Decimals = 2;
        internal int decimalPlaces = 2;

        internal int channelComboSelectedIndex = 2;
        internal int numBars;

        internal int number_of_ticks;
        internal float label_start;
        internal float label_stop;

        internal float statPixelsCount;

        private double mean;
        private double standardDev = 0;
        private int median = 0;
        private int min;
        private int max = 0;

        internal DisplayOptions displayOpt = DisplayOptions.DisplayBoth;

        internal List<int> frequency = new List<int>();
        private List<int> collectionPoints = new List<int>();
        private readonly List<float> unorderedBins = new List<float>();
        private readonly List<float> binCounts = new List<float>();
        private SortedDictionary<int, int> bins = new SortedDictionary<int, int>();

        private Bitmap binImage;

        public Histogram() { }
        public Histogram(ref byte[] data, Histogram initialData )
        {
            mean = initialData.Mean;
            min = initialData.Min;
            max = initialData.Max;
            median = initialData.Median;
            standardDev = initialData.StdDev;

            // Counts the bytes read so far and also serves as the index of the value just added.
            int d = 0;
            foreach (byte b in data)
            {
                collectionPoints.Add((int)b);
                unorderedBins.Add((float)b);
                if (d == 0 || min > collectionPoints[d])
                {
                    min = collectionPoints[d];
                }

                if (max < collectionPoints[d])
                {
                    max = collectionPoints[d];
                }

                mean = mean + collectionPoints[d];
                median = collectionPoints[d];
                ++d;
            }

            if (d > 0)
            {
                mean /= d;
                // Index of the middle element of the sorted values; d 5 gives index 2, and d 4
                // gives index 1.
                var medianLocation = (int)Math.Ceiling((decimal)d / 2) - 1;
                median = collectionPoints.OrderBy(value => value).ElementAt(medianLocation);
                foreach (int t in collectionPoints)
                {
                    // Adds up squared differences from the mean; the sum is raised to at least 2,
                    // divided by the count, and then its square root is taken.
                    standardDev += Math.Pow((t - mean), 2);
                }

                if (standardDev < 2)
                {
                    standardDev = 2;
                }

                standardDev = Math.Sqrt(standardDev / d);
            }

            CreateBinsFromCollectionData();
        }

        /// <summary>
        /// Fills frequency and Y_Axis in ascending key order, so the two lists line up with the
        /// keys of bins.
        /// </summary>
        private Bitmap CreateBinsFromCollectionData()
        {
            var histogram = collectionPoints.ToHistogram();
            foreach (var value in histogram.Values)
            {
                frequency.Add(value);
                binCounts.Add((float)value);
            }

            if (histogram.Count > 0)
            {
                // At most 3 pixels a count, so that the tallest bar stays within 300 pixels.
                var image = histogram.ToBitmap(Math.Min(3f, 300f / histogram.Values.Max()));
                this.bins = histogram;
                this.num_binsB = true;
                this.num_bins = histogram.Count;
                this.binImage = image;
            }
            else
            {
                standardDev = 1;
                mean = 0;
                median = 0;
                max = 0;
                min = 0;

                bins.Clear();
                collectionPoints.Clear();
                binImage = null;
            }


            return binImage;
        }

        /// <summary>
        /// The empty private setters throw assignments away, so these values change only through
        /// their backing fields.
        /// </summary>
        public Bitmap HistogramBitmap { get => binImage; private set { } }
        public double Mean { get => mean; private set { } }
        public double StdDev { get => standardDev; private set { } }
        public int Median { get => median; private set { } }
        public int Min { get => min; private set { } }
        public int Max { get => max; private set { } }


        public static bool IsGrayscale { get; internal set; }
        public bool IsLogarithmicView { get; internal set; }

        public List<int> Values => frequency;
        public Color Color { get; internal set; }

        public List<int> X_Axis => collectionPoints;
        public List<float> Y_Axis => binCounts;
        public List<float> Bins => unorderedBins;
    }
}
