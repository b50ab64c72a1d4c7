// Plain stand-in for the ImageTools imaging library (not served for Silverlight), in stubs/ImageTools:
// only what H264Displayer.TakeScreenshot calls. It keeps the pixels of a WriteableBitmap and writes
// them out as an uncompressed BMP picture behind the encoder's name, not as a real JPEG.
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace ImageTools
{
    public class ExtendedImage
    {
        public int PixelWidth { get; set; }
        public int PixelHeight { get; set; }
        /// <summary>Premultiplied ARGB, one int a pixel, rows top to bottom.</summary>
        public int[] Pixels { get; set; }
    }

    public static class WriteableBitmapExtensions
    {
        public static ExtendedImage ToImage(this WriteableBitmap bitmap)
        {
            return new ExtendedImage
            {
                PixelWidth = bitmap.PixelWidth,
                PixelHeight = bitmap.PixelHeight,
                Pixels = (int[])bitmap.Pixels.Clone()
            };
        }
    }
}

namespace ImageTools.IO.Jpeg
{
    public class JpegEncoder
    {
        public void Encode(ExtendedImage image, Stream stream)
        {
            int width = image.PixelWidth, height = image.PixelHeight;
            int rowSize = (width * 3 + 3) / 4 * 4;
            var writer = new BinaryWriter(stream);
            writer.Write((byte)'B');
            writer.Write((byte)'M');
            writer.Write(54 + rowSize * height);
            writer.Write(0);
            writer.Write(54);
            writer.Write(40);
            writer.Write(width);
            writer.Write(height);
            writer.Write((short)1);
            writer.Write((short)24);
            writer.Write(0);
            writer.Write(rowSize * height);
            writer.Write(2835);
            writer.Write(2835);
            writer.Write(0);
            writer.Write(0);
            var row = new byte[rowSize];
            for (int y = height - 1; y >= 0; y--)
            {
                for (int x = 0; x < width; x++)
                {
                    int pixel = image.Pixels[y * width + x];
                    row[x * 3] = (byte)pixel;
                    row[x * 3 + 1] = (byte)(pixel >> 8);
                    row[x * 3 + 2] = (byte)(pixel >> 16);
                }
                writer.Write(row);
            }
            writer.Flush();
        }
    }
}
