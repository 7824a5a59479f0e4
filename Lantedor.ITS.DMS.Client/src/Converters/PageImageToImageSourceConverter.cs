using System;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using DMSComms.Graphics;

namespace Lantedor.ITS.DMS.Client.Converters
{
    /// <summary>
    /// Shows a drawn page as an image.
    /// </summary>
    public class PageImageToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ToImageSource((PageImage)value);
        }

        /// <summary>
        /// The page saved as a BMP into memory and decoded into a frozen WPF image, which every
        /// preview of a drawn page shows.
        /// </summary>
        public static BitmapImage ToImageSource(PageImage pageImage)
        {
            var bmp = new BitmapImage();

            using (var stream = new MemoryStream())
            {
                pageImage.Image.Save(stream, ImageFormat.Bmp);
                stream.Position = 0;
                bmp.BeginInit();
                // OnLoad decodes the bitmap during EndInit, so the stream can be disposed after.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.StreamSource = stream;
                bmp.EndInit();
                bmp.Freeze();
            }

            return bmp;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This converter is one-way; nothing is pushed back to the source.
            return Binding.DoNothing;
        }
    }
}
