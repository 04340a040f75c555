/*
 * Shows the separator after a lookup value, and collapses it only for the last value of its group.
 * The separators then fall between values and not after the final one. It expects exactly two
 * bound values, the current value and the group, and any other input leaves the separator visible.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Fields.Lookup.Converters
{
    public class LookupFieldValueSeparatorVisibilityConverter : IMultiValueConverter
    {
        #region IMultiValueConverter implementation
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var result = Visibility.Visible;

            try
            {
                if (values != null && values.Length == 2)
                {
                    var currentValue = values[0];
                    var group = values[1] as IEnumerable<object>;

                    // On object operands, == compares references, so only the same instance as the
                    // group's last element collapses the separator. A boxed value that is equal
                    // but separately boxed stays visible. An empty group makes Last throw, and the
                    // catch below leaves Visible.
                    if (currentValue != null && group != null && group.Last() == currentValue)
                    {
                        result = Visibility.Collapsed;
                    }
                }
            }
            catch
            {
                //ignored
            }

            return result;
        }
        /// <summary>
        /// The binding is one-way only.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
