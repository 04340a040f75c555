/*
 * Turns a file path into a BitmapImage for one-way WPF binding. It returns null for a null value,
 * for a path that does not exist, or when loading throws.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Media.Imaging;

namespace DALTETEC.GARSALIX.Infrastructure.Converters
{
    public class FileToBitmapImageConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            BitmapImage image = null;
            if (value != null)
            {
                try
                {
                    string str = value.ToString();
                    if (File.Exists(str))
                    {
                        image = new BitmapImage();
                        image.BeginInit();
                        // OnLoad reads the whole file during EndInit, so the image keeps no handle
                        // on the file afterwards.
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        // A relative path makes this Uri constructor throw, and the catch below
                        // then returns null.
                        image.UriSource = new Uri(str);
                        image.EndInit();
                    }
                }
                catch
                {
                    image = null;
                }
            }
            return image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
