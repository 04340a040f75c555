using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    /// <summary>
    /// Image that shows a bitmap held in memory (<see cref="Data"/>) or in a local file (<see cref="FilePath"/>),
    /// as downloaded resources (icons, thumbnails) come either way.
    /// </summary>
    public class BitmapImageContainer : Image
    {
        /// <summary>
        /// Identifies the Data dependency property.
        /// </summary>
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(byte[]), typeof(BitmapImageContainer), new PropertyMetadata(null, OnImagePropertyChanged));

        /// <summary>
        /// Identifies the FilePath dependency property.
        /// </summary>
        public static readonly DependencyProperty FilePathProperty = DependencyProperty.Register("FilePath", typeof(string), typeof(BitmapImageContainer), new PropertyMetadata(null, OnImagePropertyChanged));

        /// <summary>
        /// Gets or sets the encoded bitmap (png, gif, jpg, ...) to show. Takes precedence over <see cref="FilePath"/>.
        /// </summary>
        public byte[] Data
        {
            get { return (byte[])GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        /// <summary>
        /// Gets or sets the path of the local bitmap file to show.
        /// </summary>
        public string FilePath
        {
            get { return (string)GetValue(FilePathProperty); }
            set { SetValue(FilePathProperty, value); }
        }

        private static void OnImagePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var container = (BitmapImageContainer)d;
            container.Source = container.LoadBitmap();
        }

        private BitmapImage LoadBitmap()
        {
            BitmapImage image = null;

            try
            {
                if (Data != null && Data.Length > 0)
                {
                    image = new BitmapImage();
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = new MemoryStream(Data);
                    image.EndInit();
                }
                else if (!string.IsNullOrEmpty(FilePath) && File.Exists(FilePath))
                {
                    image = new BitmapImage();
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.UriSource = new Uri(FilePath);
                    image.EndInit();
                }
            }
            catch
            {
                // Not a bitmap (for example an error page instead of an icon): show nothing.
                image = null;
            }

            return image;
        }
    }
}
