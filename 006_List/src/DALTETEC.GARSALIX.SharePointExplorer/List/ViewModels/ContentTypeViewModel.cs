/*
 * Wraps a SharePoint content type for binding, copying its Id, Name and Description into
 * change-notifying properties once during construction. The copy is a snapshot: assigning a
 * different SPContentType later raises a change for that property but does not refresh the three
 * copied values.
 */
using System.Collections.Generic;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels
{
    public class ContentTypeViewModel : ViewModel
    {
        #region Fields

        private ISPContentType spContentType;
        private string id;
        private string name;
        private string description;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// spContentType must not be null, because SetProperties reads its members immediately.
        /// </summary>
        public ContentTypeViewModel(ISPContentType spContentType)
        {
            this.SPContentType = spContentType;

            this.SetProperties();
        }

        #endregion Constructors

        #region Public Properties

        public ISPContentType SPContentType
        {
            get
            {
                return this.spContentType;
            }
            set
            {
                // The content type is compared by reference, while the string setters below
                // compare by value, so reassigning an equal string raises nothing.
                if (this.spContentType != value)
                {
                    this.spContentType = value;
                    this.NotifyPropertyChanged("SPContentType");
                }
            }
        }

        public string Id
        {
            get
            {
                return this.id;
            }
            set
            {
                if (this.id != value)
                {
                    this.id = value;
                    this.NotifyPropertyChanged("Id");
                }
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                if (this.name != value)
                {
                    this.name = value;
                    this.NotifyPropertyChanged("Name");
                }
            }
        }

        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                if (this.description != value)
                {
                    this.description = value;
                    this.NotifyPropertyChanged("Description");
                }
            }
        }

        #endregion Public Properties

        #region Methods

        /// <summary>
        /// Runs through the public setters, so each copied value raises its own PropertyChanged
        /// notification during construction, before any outside handler can have subscribed.
        /// </summary>
        private void SetProperties()
        {
            this.Id = this.SPContentType.Id;
            this.Name = this.SPContentType.Name;
            this.Description = this.SPContentType.Description;
        }

        #endregion Methods
    }
}
