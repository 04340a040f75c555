/*
 * Converts between an UploadIssueAction value and a bool for a single option, which suits a group
 * of check or radio controls that each bind one converter instance with its own Action. Convert
 * returns true only when the value is an UploadIssueAction equal to Action; ConvertBack returns
 * Action for a value that parses as true and UploadIssueAction.None for false, null or text that
 * is not a boolean.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Converters
{
    public class UploadIssueActionToBoolConverter : DependencyObject, IValueConverter
    {
        /// <summary>
        /// Registered as a dependency property so each converter instance can have its Action set
        /// in XAML.
        /// </summary>
        public static DependencyProperty ActionProperty = DependencyProperty.Register("Action", typeof(UploadIssueAction), typeof(UploadIssueActionToBoolConverter));

        public UploadIssueAction Action 
        {
            get { return (UploadIssueAction)GetValue(ActionProperty); }
            set { SetValue(ActionProperty, value); }        
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value is UploadIssueAction && (UploadIssueAction)value == this.Action)
            {
                return true;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool b;
            if (value != null && Boolean.TryParse(value.ToString(), out b))
            {
                if (b)
                    return this.Action;
            }

            return UploadIssueAction.None;
        }
    }
}
