/*
 * Represents one selectable filter value, pairing the raw value used for matching with a formatted
 * value for display and a checked flag. Each setter raises a change notification only when the
 * stored value actually differs.
 */
using System.Collections.Generic;
using DALTETEC.GARSALIX.Infrastructure.MVVM;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels
{
    public class FilterViewModel : ViewModel
    {
        /// <summary>
        /// IsChecked keeps its default of false with this constructor.
        /// </summary>
        public FilterViewModel(object rawValue, object formattedValue)
        {
            this.RawValue = rawValue;
            this.FormattedValue = formattedValue;
        }

        public FilterViewModel(object rawValue, object formattedValue, bool isChecked)
        {
            this.RawValue = rawValue;
            this.FormattedValue = formattedValue;
            this.IsChecked = isChecked;
        }

        private object rawValue;

        public object RawValue
        {
            get
            {
                return this.rawValue;
            }
            set
            {
                // Comparing object values uses reference equality, so two separately boxed copies
                // of the same number count as a change and raise a notification.
                if (this.rawValue != value)
                {
                    this.rawValue = value;
                    this.NotifyPropertyChanged("RawValue");
                }
            }
        }

        private object formattedValue;

        public object FormattedValue
        {
            get
            {
                // An empty string reads back as null, so "" and a null value display the same way;
                // any other value, including a non-string, is returned unchanged.
                if (this.formattedValue is string && string.IsNullOrEmpty((string)this.formattedValue))
                {
                    return null;
                }

                return this.formattedValue;
            }
            set
            {
                if (this.formattedValue != value)
                {
                    this.formattedValue = value;
                    this.NotifyPropertyChanged("FormattedValue");
                }
            }
        }

        private bool isChecked;

        public bool IsChecked
        {
            get
            {
                return this.isChecked;
            }
            set
            {
                if (this.isChecked != value)
                {
                    this.isChecked = value;
                    this.NotifyPropertyChanged("IsChecked");
                }
            }
        }
    }
}
