using System;
using System.Globalization;

namespace DALTETEC.GARSALIX.Infrastructure.Converters
{
    /// <summary>
    /// The boolean or converter.
    /// OR of two boolean values
    /// </summary>
    public class BooleanOrConverter : MultiValueConverter<bool, bool, bool>
    {
        /// <summary>
        /// convert the boolean or
        /// </summary>
        /// <param name="value1">
        /// value1.
        /// </param>
        /// <param name="value2">
        /// value2.
        /// </param>
        /// <param name="parameter">
        /// parameter
        /// </param>
        /// <param name="culture">
        /// culture.
        /// </param>
        /// <returns>
        /// or of the input booleans
        /// </returns>
        protected override bool Convert(bool value1, bool value2, object parameter, CultureInfo culture)
        {
            // True when either input is true; parameter and culture are not used.
            return value1 || value2;
        }
    }
}
