/*
 * Represents one row of a list view. It is built either with the view alone, as group rows are, or
 * with an SPItem. In the SPItem case the constructor precomputes a display value for every field
 * of the view's SPView and stores them in a dictionary keyed by internal name. The indexer and
 * GetDisplayValue read that dictionary, and the indexer setter adds or replaces entries.
 * IsSelected keeps the view's shared Selection collection in step with the flag. Properties taken
 * from the SPItem fall back to null or false when there is none.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels
{
    public class ItemViewModel : ViewModel, IItemContext
    {
        private String title;
        private String iconUrl;
        private Boolean isSelected;
        /// <summary>
        /// Stays null for rows built with only a view; the indexer getter then returns null and its
        /// setter does nothing.
        /// </summary>
        protected Dictionary<String, Object> displayValues;

        public ItemViewModel(ViewViewModel view)
        {
            this.View = view;
        }
        
        /// <summary>
        /// View is assigned before EnsureDisplayValues because that method reads View.SPView and
        /// View.List.
        /// </summary>
        public ItemViewModel(ISPItem spItem, ViewViewModel view)
        {
            this.SPItem = spItem;
            this.View = view;
            this.IsSelectable = true;
            this.EnsureDisplayValues();
        }
        
        public ISPItem SPItem { get; private set; }
        
        public ViewViewModel View { get; private set; }

        public String Title 
        {
            get { return this.title; }
            set
            {
                if (this.title != value)
                {
                    this.title = value;
                    this.NotifyPropertyChanged("Title");
                }
            }
        }

        public String IconUrl
        {
            get { return this.iconUrl; }
            set 
            {
                // Unlike Title, this setter raises a notification on every assignment, even of the
                // same value.
                this.iconUrl = value;
                this.NotifyPropertyChanged("IconUrl");
            }
        }

        public String Id
        {
            get
            {
                if (this.SPItem != null)
                {
                    return this.SPItem.Id;
                }

                return null;
            }
        }

        public Boolean IsCheckedOut
        {
            get
            {
                if (this.SPItem != null)
                {
                    return this.SPItem.CheckedOut;
                }

                return false;
            }
        }

        public Boolean IsFolder
        {
            get
            {
                if (this.SPItem != null)
                {
                    return this.SPItem.IsFolder;
                }

                return false;
            }
        }

        public virtual Boolean IsGroup
        {
            get { return false; }
        }

        /// <summary>
        /// Set to true only by the SPItem constructor; rows built with only the view keep the
        /// default false.
        /// </summary>
        public Boolean IsSelectable { get; set; }

        public virtual Boolean IsSelected
        {
            get { return this.isSelected; }
            set
            {
                // The equality guard stops repeated sets from touching Selection again. The
                // Contains checks below keep the collection free of duplicates.
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    this.NotifyPropertyChanged("IsSelected");

                    var listSelection = this.View.Selection;

                    // Defers change notifications so the add or remove reaches listeners as one
                    // batch.
                    using (listSelection.DeferChanges())
                    {
                        if (value)
                        {
                            if (!listSelection.Contains(this))
                            {
                                listSelection.Add(this);
                            }
                        }
                        else
                        {
                            if (listSelection.Contains(this))
                            {
                                listSelection.Remove(this);
                            }
                        }
                    }
                }
            }
        }
        
        bool IItemContext.IsFolder
        {
            get { return this.IsFolder; }
        }

        public IViewContext ViewContext
        {
            get { return this.View; }
        }

        public object this[string fieldName]
        {
            get 
            {
                var result = default(Object);

                try
                {
                    // A missing dictionary, a missing key or any exception all give null.
                    if (this.displayValues != null)
                    {
                        if (this.displayValues.ContainsKey(fieldName))
                        {
                            return this.displayValues[fieldName];
                        }
                    }
                }
                catch
                {
                }

                return result;
            }
            set
            {
                try
                {
                    // Writes are dropped silently when the dictionary was never created, and any
                    // exception is swallowed.
                    if (this.displayValues != null)
                    {
                        if (this.displayValues.ContainsKey(fieldName))
                        {
                            this.displayValues[fieldName] = value;
                        }
                        else
                        {
                            this.displayValues.Add(fieldName, value);
                        }
                    }
                }
                catch
                {
                }
            }
        }

        #region Private Methods
        /// <summary>
        /// This method pre-formats the display data.
        /// </summary>
        private void EnsureDisplayValues()
        {
            if (this.SPItem != null)
            {
                this.Title = this.SPItem.Title;

                // Reuses the dictionary if one exists, clearing it first so values from a previous
                // fill don't linger.
                if (this.displayValues != null)
                {
                    this.displayValues.Clear();
                }
                else
                {
                    this.displayValues = new Dictionary<String, Object>();
                }

                // A field whose read or formatting throws is skipped and reads as null later. A
                // repeated internal name makes Add throw, so the first value is kept.
                foreach (var spField in this.View.SPView.Fields)
                {
                    try
                    {
                        var rawValue = this.SPItem[spField.InternalName];
                        var displayValue = spField.GetDisplayValue(this.View.List.SPList, this.View.SPView, this.SPItem, rawValue);

                        this.displayValues.Add(spField.InternalName, displayValue);
                    }
                    catch
                    {
                    }
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Same lookup as the indexer getter, so unknown names return null.
        /// </summary>
        public Object GetDisplayValue(String fieldName)
        {
            return this[fieldName];
        }

        #endregion
    }

}
