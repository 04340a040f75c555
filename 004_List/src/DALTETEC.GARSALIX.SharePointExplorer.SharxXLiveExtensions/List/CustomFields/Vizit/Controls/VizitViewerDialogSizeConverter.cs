/*
 * One-way WPF value converter that sizes a dialog to 80 percent of a bound size.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.Vizit.Controls
{
    public class VizitViewerDialogSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Example: 1000.0 becomes 800.0. A value that is not a boxed double, such as a
                // boxed int or null, fails the cast and gives NaN.
                return ((Double)value) * 0.8;
            }
            catch
            {
                return Double.NaN;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the forward direction works, so bindings using this converter must not write
            // back.
            throw new NotImplementedException();
        }
    }
}
