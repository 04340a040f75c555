using System.Linq.Expressions;
using DALTETEC.GARSALIX.Infrastructure.MVVM;

namespace DALTETEC.GARSALIX.Outlook.Settings.ViewModels
{
    /// <summary>
    /// Represents a setting page view Model.
    /// </summary>
    public class SettingsPageViewModel : ViewModel
    {
        #region Fields

        private bool isSelected;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsPageViewModel"/> class
        /// </summary>
        public SettingsPageViewModel(ISettingsPage settingsPage) 
        {
            // The page is not null-checked. It is stored as given and never replaced afterwards.
            this.SettingsPage = settingsPage;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the setting page instance.
        /// </summary>
        public ISettingsPage SettingsPage { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating is page selected or not.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                // The event fires only on a real change. Repeated writes of the same value, such
                // as from two-way bindings, raise nothing.
                if (this.isSelected != value)
                {
                    this.isSelected = value;

                    // The name is passed as a literal string. It must match the property name, or
                    // bound views stop updating after a rename.
                    this.NotifyPropertyChanged("IsSelected");                    
                }
            }
        }

        #endregion
    }
}
