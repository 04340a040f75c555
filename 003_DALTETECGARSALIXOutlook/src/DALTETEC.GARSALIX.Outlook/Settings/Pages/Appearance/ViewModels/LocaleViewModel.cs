/*
 * Wraps a Locale for a selectable list, exposing its culture's native name and an IsSelected flag
 * that raises change notification only when the value actually changes.
 */
namespace DALTETEC.GARSALIX.Outlook.Settings.Pages.Appearance.ViewModels
{
    using DALTETEC.GARSALIX.Infrastructure.Localization;
    using DALTETEC.GARSALIX.Infrastructure.MVVM;


    public class LocaleViewModel : ViewModel
    {
        #region Fields

        private bool isSelected;

        #endregion


        #region Constructor

        public LocaleViewModel(Locale locale)
        {
            this.Locale = locale;
        }

        #endregion


        #region Properties

        public Locale Locale { get; private set; }

        public string DisplayName
        {
            get
            {
                // A null Locale gives an empty name instead of throwing.
                if (this.Locale != null)
                {
                    // Uses the culture's name in its own language, for example "Deutsch
                    // (Deutschland)" for de-DE.
                    return this.Locale.CultureInfo.NativeName;
                }

                return string.Empty;
            }
        }

        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                // Assigning the current value raises no notification, so bound lists are not
                // refreshed needlessly.
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    this.NotifyPropertyChanged("IsSelected");
                }
            }
        }
        #endregion
    }
}
