/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone and the phone SDK's
 * imaging extensions): bitmaps that keep their source (a Uri or the bytes of a stream). Nothing is
 * decoded; SaveJpeg writes the bytes the bitmap was given.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions
    {
        None = 0,
        DelayCreation = 2
    }

    public abstract class BitmapSource : ImageSource
    {
        public int PixelWidth { get; internal set; }
        public int PixelHeight { get; internal set; }

        // The bytes last given to SetSource (from the stream's start when it can seek).
        internal byte[] Bytes { get; private set; }

        public void SetSource(Stream streamSource)
        {
            if (streamSource.CanSeek)
            {
                streamSource.Position = 0;
            }
            MemoryStream copy = new MemoryStream();
            streamSource.CopyTo(copy);
            Bytes = copy.ToArray();
        }
    }

    public sealed class BitmapImage : BitmapSource
    {
        public BitmapImage()
        {
            CreateOptions = BitmapCreateOptions.DelayCreation;
        }

        public BitmapImage(Uri uriSource) : this()
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }
        public BitmapCreateOptions CreateOptions { get; set; }
    }

    public sealed class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
        }
    }

    // An image's address, in XAML or a binding, becomes a bitmap of that address; no address, no image.
    internal sealed class ImageSourceTextConverter : TypeConverter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string address = (string)value;
            return address.Length == 0 ? null : new BitmapImage(new Uri(address, UriKind.RelativeOrAbsolute));
        }
    }

    public static class Extensions
    {
        // Writes the bitmap's source bytes as they came (no re-encoding, size and quality ignored).
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            if (bitmap.Bytes != null)
            {
                targetStream.Write(bitmap.Bytes, 0, bitmap.Bytes.Length);
            }
        }
    }
}
