using System.ComponentModel;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Fields
{
    /// <summary>
    /// Base of the display values a field hands to its cell template; notifies the cell of changed values.
    /// </summary>
    public abstract class FieldDisplayValue : INotifyPropertyChanged
    {
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for the given property.
        /// </summary>
        /// <param name="propertyName">The name of the changed property.</param>
        protected void NotifyPropertyChanged(string propertyName)
        {
            // The handler is copied first, so a subscriber removed between the null check and the
            // call cannot cause a NullReferenceException.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
