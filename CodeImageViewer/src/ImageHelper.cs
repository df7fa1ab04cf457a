/*
 * Opens image files into one-layer EditedImages and renders every edit. It reads binary (P5) and
 * ASCII (P2) PGM files itself, as 8-bit gray at 96 dpi with samples scaled from maxval to 255, and
 * leaves every other format to WPF's decoders, whose pixels it gives 96 dpi too, so that an
 * image's size in device-independent units is its size in pixels; files are read whole, so none
 * stays locked. Temp copies made by OpenCopy are queued for the expanded map views to delete. It
 * also keeps the gray bytes of the image last opened, which the histograms read through
 * GrayPixels(), and the current image and image tab rectangles.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CodeImageViewer.ImageEditing;
using CodeImageViewer.Model;

namespace CodeImageViewer
{
    public static class ImageHelper
    {
        private static readonly ConcurrentQueue<string> imagesQueue = new ConcurrentQueue<string>();
        private static string lastOpenedPath = string.Empty;
        private static byte[] lastImageData = new byte[0];

        /// <summary>
        /// The current image or selection rectangle, written by RenderingDefaultTool.
        /// </summary>
        public static ApiHelper.RECT CurrentImageRECT { get; set; }

        /// <summary>
        /// The image tab's client area in screen pixels, written by MainWindow.
        /// </summary>
        public static ApiHelper.RECT ImageTabClientArea { get; set; }

        /// <summary>
        /// Runs draw on a new visual and renders the result, with any Effect or Transform that draw
        /// set, into a 96-dpi bitmap of width by height pixels, at least 1 by 1.
        /// </summary>
        public static BitmapSource CreateRenderTarget(int width, int height, DrawingCallback draw)
        {
            var visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                draw(visual, context);
            }
            var target = new RenderTargetBitmap(Math.Max(width, 1), Math.Max(height, 1), 96, 96, PixelFormats.Pbgra32);
            target.Render(visual);
            return target;
        }

        public static EditedImage Open(FileInfo file)
        {
            return OpenFileFromExtendedMode(file);
        }

        /// <summary>
        /// Loads the file itself into an image whose single layer "Layer 1" carries the file's
        /// path, as the image does; null when the file cannot be read or decoded.
        /// </summary>
        public static EditedImage OpenFileFromExtendedMode(FileInfo file)
        {
            try
            {
                BitmapSource bitmap = Decode(file.FullName);
                lastImageData = GetGrayBytes(bitmap);
                lastOpenedPath = file.FullName;
                var image = new EditedImage() { FullName = file.FullName };
                image.AddLayer();
                image.CurrentLayer.Image = bitmap;
                image.CurrentLayer.FullName = file.FullName;
                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Copies the file into the temp folder, queues the copy's path and opens the copy. With
        /// asPng the copy is written as PNG, so System.Drawing can read it even when the original
        /// is a PGM. Null when the file cannot be read, copied or decoded.
        /// </summary>
        public static EditedImage OpenCopy(FileInfo file, bool asPng)
        {
            try
            {
                string copy = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "_" + file.Name);
                if (asPng)
                {
                    copy = Path.ChangeExtension(copy, ".png");
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(Decode(file.FullName)));
                    using (FileStream stream = File.Create(copy))
                    {
                        encoder.Save(stream);
                    }
                }
                else
                {
                    File.Copy(file.FullName, copy);
                }
                imagesQueue.Enqueue(copy);
                return OpenFileFromExtendedMode(new FileInfo(copy));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Drops the gray bytes kept for the file, if it was the one opened last.
        /// </summary>
        public static void Close(FileInfo file)
        {
            if (lastOpenedPath == file.FullName)
            {
                lastOpenedPath = string.Empty;
                lastImageData = new byte[0];
            }
        }

        public static ConcurrentQueue<string> GetImagesQueue()
        {
            return imagesQueue;
        }

        /// <summary>
        /// The 8-bit gray pixels, row by row, of the image opened or copied last.
        /// </summary>
        public static byte[] GrayPixels()
        {
            return lastImageData;
        }

        private static BitmapSource Decode(string path)
        {
            byte[] data = File.ReadAllBytes(path);
            if (data.Length > 1 && data[0] == 'P' && (data[1] == '5' || data[1] == '2'))
            {
                return ReadPgm(data);
            }
            BitmapFrame frame = BitmapFrame.Create(new MemoryStream(data), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            int stride = (frame.PixelWidth * frame.Format.BitsPerPixel + 7) / 8;
            var pixels = new byte[stride * frame.PixelHeight];
            frame.CopyPixels(pixels, stride, 0);
            return BitmapSource.Create(frame.PixelWidth, frame.PixelHeight, 96, 96, frame.Format, frame.Palette, pixels, stride);
        }

        /// <summary>
        /// P5 samples follow the single whitespace after maxval as bytes, or as big-endian byte
        /// pairs when maxval is above 255; P2 samples are decimal numbers. Each sample becomes
        /// value * 255 / maxval, so maxval 1023 turns 1023 into 255.
        /// </summary>
        private static BitmapSource ReadPgm(byte[] data)
        {
            int index = 2;
            int width = ReadPgmNumber(data, ref index);
            int height = ReadPgmNumber(data, ref index);
            int maxValue = ReadPgmNumber(data, ref index);
            index++;
            var pixels = new byte[width * height];
            for (int i = 0; i < pixels.Length; i++)
            {
                int value;
                if (data[1] == '2')
                {
                    value = ReadPgmNumber(data, ref index);
                }
                else if (maxValue > 255)
                {
                    value = data[index] << 8 | data[index + 1];
                    index += 2;
                }
                else
                {
                    value = data[index++];
                }
                pixels[i] = (byte)(value * 255 / maxValue);
            }
            return BitmapSource.Create(width, height, 96, 96, PixelFormats.Gray8, null, pixels, width);
        }

        /// <summary>
        /// Skips whitespace and '#' comments, which run to the end of their line, then reads a
        /// decimal number.
        /// </summary>
        private static int ReadPgmNumber(byte[] data, ref int index)
        {
            while (char.IsWhiteSpace((char)data[index]) || data[index] == '#')
            {
                if (data[index] == '#')
                {
                    while (data[index] != '\n')
                    {
                        index++;
                    }
                }
                else
                {
                    index++;
                }
            }
            int value = 0;
            while (index < data.Length && char.IsDigit((char)data[index]))
            {
                value = value * 10 + data[index++] - '0';
            }
            return value;
        }

        private static byte[] GetGrayBytes(BitmapSource bitmap)
        {
            var gray = new FormatConvertedBitmap(bitmap, PixelFormats.Gray8, null, 0);
            var pixels = new byte[gray.PixelWidth * gray.PixelHeight];
            gray.CopyPixels(pixels, gray.PixelWidth, 0);
            return pixels;
        }
    }
}
