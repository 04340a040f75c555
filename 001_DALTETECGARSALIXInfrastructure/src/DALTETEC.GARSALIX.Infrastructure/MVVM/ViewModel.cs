using System.ComponentModel;
using System.Windows.Input;

namespace DALTETEC.GARSALIX.Infrastructure.MVVM
{
    /// <summary>
    /// Base of the view models: property change notification and the view's load and unload commands.
    /// </summary>
    public abstract class ViewModel : INotifyPropertyChanged
    {
        private ICommand loadCommand;
        private ICommand unloadCommand;
        private bool isBusy;
        private bool isLoaded;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary> Gets or sets the command the view runs when it is loaded. </summary>
        public ICommand LoadCommand
        {
            get { return loadCommand; }
            set
            {
                if (loadCommand != value)
                {
                    loadCommand = value;
                    NotifyPropertyChanged("LoadCommand");
                }
            }
        }

        /// <summary> Gets or sets the command the view runs when it is unloaded. </summary>
        public ICommand UnloadCommand
        {
            get { return unloadCommand; }
            set
            {
                if (unloadCommand != value)
                {
                    unloadCommand = value;
                    NotifyPropertyChanged("UnloadCommand");
                }
            }
        }

        /// <summary> Gets or sets a value indicating whether the view model is working. </summary>
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy != value)
                {
                    isBusy = value;
                    NotifyPropertyChanged("IsBusy");
                }
            }
        }

        /// <summary> Gets or sets a value indicating whether the view model has loaded its data. </summary>
        public bool IsLoaded
        {
            get { return isLoaded; }
            set
            {
                if (isLoaded != value)
                {
                    isLoaded = value;
                    NotifyPropertyChanged("IsLoaded");
                }
            }
        }

        /// <summary> Gets or sets data handed to the view model by whoever opened it. </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Raises PropertyChanged for all properties (an empty property name).
        /// </summary>
        public void NotifyPropertyChanged()
        {
            NotifyPropertyChanged(string.Empty);
        }

        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
