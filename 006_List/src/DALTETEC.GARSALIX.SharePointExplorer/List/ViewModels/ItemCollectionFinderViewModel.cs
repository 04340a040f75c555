using System;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels
{
    /// <summary>
    /// The search of a view: its search conditions live in the view's query (SearchWhereFields), one "contains the text"
    /// condition for each text column of the view; the view then loads the items that match, from all its folders.
    /// </summary>
    public class ItemCollectionFinderViewModel : ViewModel
    {
        private String text;

        public ItemCollectionFinderViewModel(ViewViewModel view)
        {
            this.View = view;
            this.FindCommand = new Command(this.FindCommandExecute, this.FindCommandCanExecute);
        }

        public ViewViewModel View { get; private set; }

        /// <summary>Gets or sets the text to find.</summary>
        public String Text
        {
            get { return this.text; }
            set
            {
                if (this.text != value)
                {
                    this.text = value;
                    this.NotifyPropertyChanged("Text");
                }
            }
        }

        /// <summary>Gets the command that loads the items matching the text (all items again when it is empty).</summary>
        public Command FindCommand { get; private set; }

        public void Reset()
        {
            if (this.View.Query != null)
            {
                // The search conditions are cleared, but the rest of the query stays as it is.
                this.View.Query.SearchWhereFields.Clear();
            }
        }

        private Boolean FindCommandCanExecute(Object param)
        {
            return this.View.Query != null && this.View.Fields != null && this.View.LoadItemsCommand.CanExecute(null);
        }

        private void FindCommandExecute(Object param)
        {
            this.Reset();

            if (!String.IsNullOrWhiteSpace(this.Text))
            {
                foreach (FieldViewModel field in this.View.Fields)
                {
                    // The name and title link columns are computed from the file name and the title.
                    ISPField spField = field.SPField;
                    if (field.InternalName.StartsWith("LinkFilename", StringComparison.Ordinal))
                    {
                        // The indexer result can be null, which the null check below skips.
                        spField = this.View.List.SPList.Fields["FileLeafRef"];
                    }
                    else if (field.InternalName.StartsWith("LinkTitle", StringComparison.Ordinal))
                    {
                        spField = this.View.List.SPList.Fields["Title"];
                    }

                    // Only text, note and file columns take a "contains" condition. The conditions
                    // are joined with Or, so any matching column returns the item.
                    if (spField != null && (spField.Type == SPFieldType.Text || spField.Type == SPFieldType.Note || spField.Type == SPFieldType.File))
                    {
                        this.View.Query.AddSearchWhereField(new SPQueryWhereField("Or", spField, "Text", "Contains", this.Text.Trim(), String.Empty));
                    }
                }
            }

            // clearFinder is false so the conditions just built survive; paging restarts from the
            // first page.
            this.View.Clear(clearItems: true, clearPaginator: true, clearFinder: false, clearSorting: false, clearFiltering: false, clearGroupStateCache: false, clearSelectionCache: true);
            // Busy is set before loading so the paging command cannot start a second load.
            this.View.IsBusy = true;
            this.View.LoadItemsCommand.Execute(null);
        }
    }
}
