namespace DALTETEC.GARSALIX.Infrastructure.Themes
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Simple bean for do the theme data sharable.
    /// </summary>
    public sealed class Theme
    {
        private string accentColor;

        public Theme(Uri location)
        {
            // The name is the file name without extension, so a location ending in Blue.xaml gives
            // Blue.
            Name = CreateThemeName(location);
            Location = location; 
        }

        /// <summary>
        /// Theme name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Location of theme.
        /// </summary>
        public Uri Location { get; set; }

        /// <summary>
        /// Returns the accent color.
        /// </summary>
        public string AccentColor {
            get 
            {
                // A failed load leaves the string empty, so the lookup is tried again on every
                // access until it succeeds.
                if (string.IsNullOrWhiteSpace(accentColor))
                {
                    accentColor = LoadAccentColor();
                }
                return accentColor;
            }
        }

        /// <summary>
        /// Create name based on filename with value and return.
        /// </summary>
        private string CreateThemeName(Uri location)
        {
            return Path.GetFileNameWithoutExtension(location.OriginalString);
        }

        /// <summary>
        /// Load the resource and return colors
        /// </summary>
        private string LoadAccentColor()
        {
            var color = string.Empty;
            try
            {
                // Any failure yields the empty string, whether the dictionary cannot load or
                // ThemePrimaryColor is missing or not a Color.
                var dictionary = new ResourceDictionary() { Source = Location };
                color = ((Color)dictionary["ThemePrimaryColor"]).ToString();
            }
            catch (Exception)
            {
            }

            return color;
        }
    }
}
