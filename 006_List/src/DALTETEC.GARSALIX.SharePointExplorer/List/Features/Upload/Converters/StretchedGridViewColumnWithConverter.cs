/*
 * Computes a column width for a GridView inside the ListView passed as the bound value: either a
 * percentage of the list's width, or the space left after the other columns.
 */
using System.Windows.Controls;
using System.Windows.Data;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Converters
{
    public class StretchedGridViewColumnWithConverter : IValueConverter
    {
        #region IValueConverter

        public object Convert(object value, System.Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return null;

            var listView = value as ListView;            
            var gridView = listView.View as GridView;
            
            int minValueWidth = 0;
            // A parameter that parses as an integer is the minimum width; anything else is read as
            // a percentage with its last character stripped, e.g. "30%" on a 500-wide list gives
            // 150.
            bool isPercentage = parameter != null && !int.TryParse(parameter.ToString(), out minValueWidth);

            if (isPercentage)
            {
                //parameter is a procentage.
                var procent = parameter.ToString();
                var procentValue = double.Parse(procent.Substring(0, procent.Length - 1));
                return listView.ActualWidth * procentValue / 100;
            }

            double otherColumnsWidth = 0;
            // Sums every column except the last, e.g. columns of 100 and 150 on a 500-wide list
            // leave 250, which is returned unless the minimum is larger.
            for (int i = 0; i < gridView.Columns.Count - 1; i++)
            {
                var column = gridView.Columns[i];
                otherColumnsWidth += column.ActualWidth;
            }            

            double newWidth = listView.ActualWidth - otherColumnsWidth;

            if (newWidth > minValueWidth)
                return newWidth;
            else
                return minValueWidth;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }

        #endregion IValueConverter
    }
}
