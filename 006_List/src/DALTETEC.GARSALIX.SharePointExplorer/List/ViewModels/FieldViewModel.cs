using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels
{
    /// <summary>
    /// Implements the ViewModel for a ViewField.
    /// </summary>
    public class FieldViewModel : ViewModel, IFieldContext
    {
        /// <summary>
        /// A <see cref="Boolean"/> that indicates whether the ViewField is sorted in ascending order.
        /// </summary>
        private Boolean isSortedInAscendingOrder;

        /// <summary>
        /// A <see cref="Boolean"/> that indicates whether the ViewField is sorted in descending order.
        /// </summary>
        private Boolean isSortedInDescendingOrder;

        /// <summary>
        /// A <see cref="Boolean"/> that indicates whether the field has been filtered in the ViewQuery.
        /// </summary>
        private Boolean isFiltered;

        /// <summary>
        /// A <see cref="Boolean"/> that indicates whether the ViewField is checked to be visible in the ViewModel.
        /// </summary>
        private Boolean isChecked;

        /// <summary>
        /// The <see cref="ViewViewModel"/> that contains this ViewField.
        /// </summary>
        private ViewViewModel view;

        /// <summary>
        /// The <see cref="ItemsSource"/> containing the filter values for this ViewField taken from the ViewViewModel.
        /// </summary>
        private ItemsSource<FilterViewModel> filters;

        /// <summary>
        /// Constructs a <see cref="FieldViewModel"/>.
        /// </summary>
        /// <param name="spField">A <see cref="ISPField"/> that represents this ViewField instance.</param>
        /// <param name="view">A <see cref="ViewViewModel"/> that represents the View that contains this ViewField instance.</param>
        public FieldViewModel(ISPField spField, ViewViewModel view)
        {
            this.SPField = spField;
            this.View = view;

           // Load and Unload are a pair. Load creates the CancellationTokenSource whose token
           // LoadFiltersCommandExecute passes to LoadItems, and Unload cancels and drops it.
           this.LoadCommand = new Command(this.LoadCommandExecute, this.LoadCommandCanExecute);
           this.UnloadCommand = new Command(this.UnloadCommandExecute, this.UnloadCommandCanExecute);
           this.LoadFiltersCommand = new AsyncCommand(this.LoadFiltersCommandExecute, this.LoadFiltersCommandCanExecute, this.LoadFiltersCommandOnError);
           this.AddFilterCommand = new Command(this.AddFilterCommandExecute, this.AddFilterCommandCanExecute);
           this.RemoveFilterCommand = new Command(this.RemoveFilterCommandExecute, this.RemoveFilterCommandCanExecute);
           this.ClearFiltersCommand = new Command(ClearFiltersCommandExecute, ClearFiltersCommandCanExecute);
           this.SortCommand = new Command(SortCommandExecute, SortCommandCanExecute);
        }

        /// <summary>
        /// Gets the <see cref="System.String"/> that represents the user interface text for the ViewField Title.
        /// </summary>
        public String Title
        {
            get
            {
                // Falls back to an empty string, so bindings never receive null for a missing
                // field or a blank display name.
                if (this.SPField != null && !String.IsNullOrWhiteSpace(this.SPField.DisplayName))
                {
                    return this.SPField.DisplayName;
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="System.String"/> that represents the internal name for the ViewField.
        /// </summary>
        public String InternalName
        {
            get
            {
                // Unlike Title, this reads SPField without a null check, so it requires a non-null
                // field.
                return this.SPField.InternalName;
            }
        }
        
        /// <summary>
        /// Gets the <see cref="System.Boolean"/> that indicates whether the ViewField is sortable.
        /// </summary>
        public Boolean IsSortable
        {
            get
            {
                return this.SPField.Sortable;
            }
        }

        /// <summary>
        /// Gets the <see cref="System.Boolean"/> that indicates whether the ViewField is sorted.
        /// </summary>
        public Boolean IsSorted
        {
            get
            {
                if (this.IsSortedInAscendingOrder || this.IsSortedInDescendingOrder)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="System.Boolean"/> that indicates whether the 
        /// ViewField is sorted in ascending order.
        /// </summary>
        public Boolean IsSortedInAscendingOrder
        {
            get
            {
                return this.isSortedInAscendingOrder;
            }
            set
            {
                if (this.isSortedInAscendingOrder != value)
                {
                    this.isSortedInAscendingOrder = value;

                    // IsSorted is derived from both flags, so each flag change must also raise a
                    // change notice for IsSorted.
                    this.NotifyPropertyChanged("IsSortedInAscendingOrder");
                    this.NotifyPropertyChanged("IsSorted");
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="System.Boolean"/> that indicates whether the 
        /// ViewField is sorted in descending order.
        /// </summary>
        public Boolean IsSortedInDescendingOrder
        {
            get
            {
                return this.isSortedInDescendingOrder;
            }
            set
            {
                if (this.isSortedInDescendingOrder != value)
                {
                    this.isSortedInDescendingOrder = value;

                    this.NotifyPropertyChanged("IsSortedInDescendingOrder");
                    this.NotifyPropertyChanged("IsSorted");
                }
            }
        }

        
        /// <summary>
        /// Gets the <see cref="System.Boolean"/> that indicates whether the ViewField is filterable.
        /// </summary>
        public Boolean IsFilterable
        {
            get
            {
                return this.SPField.Filterable;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="System.Boolean"/> that indicates whether the 
        /// ViewField is filtered in the ViewQuery.
        /// </summary>
        public Boolean IsFiltered
        {
            get
            {
                return this.isFiltered;
            }
            set
            {
                if (this.isFiltered != value)
                {
                    this.isFiltered = value;

                    this.NotifyPropertyChanged("IsFiltered");
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="System.Boolean"/> that indicates whether the 
        /// ViewField is checked and should be visible in the user interface.
        /// </summary>
        public Boolean IsChecked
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

        /// <summary>
        /// Gets or sets the <see cref="ViewViewModel"/> that contains this ViewField instance.
        /// </summary>
        public ViewViewModel View
        {
            get
            {
                return this.view;
            }
            set
            {
                if (this.view != value)
                {
                    this.view = value;

                    this.NotifyPropertyChanged("View");
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="ItemsSource"/> that contains filter values for this ViewField instance.
        /// </summary>
        public ItemsSource<FilterViewModel> Filters
        {
            get { return this.filters; }
            set
            {
                if (this.filters != value)
                {
                    this.filters = value;
                    this.NotifyPropertyChanged("Filters");
                }
            }
        }

        /// <summary>
        /// Gets the cancellation token source used by the ViewField for managing separate background threads.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource { get; private set; }

        /// <summary>
        /// Gets the <see cref="AsyncCommand"/> that loads the ViewField item filters.
        /// </summary>
        public AsyncCommand LoadFiltersCommand { get; private set; }

        /// <summary>
        /// Gets the <see cref="Command"/> that adds a filter for this ViewField instance.
        /// </summary>
        public Command AddFilterCommand { get; private set; }

        /// <summary>
        /// Gets the <see cref="Command"/> that removes a filter for this ViewField instance.
        /// </summary>
        public Command RemoveFilterCommand { get; private set; }

        /// <summary>
        /// Gets the <see cref="Command"/> that clears filters for this ViewField instance.
        /// </summary>
        public Command ClearFiltersCommand { get; private set; }

        /// <summary>
        /// Gets the <see cref="Command"/> that sorts the ViewQuery using this ViewField instance.
        /// </summary>
        public Command SortCommand { get; private set; }

        /// <summary>
        /// Gets the <see cref="ISPField"/> that is associated with this ViewField instance.
        /// </summary>
        public ISPField SPField { get; private set; }

        private Boolean LoadCommandCanExecute(Object param)
        {
            return true;
        }

        private void LoadCommandExecute(Object param)
        {
            this.IsChecked = true;
            // A new source is made on every load. It must exist before LoadFiltersCommand runs,
            // because that work reads its Token.
            this.CancellationTokenSource = new CancellationTokenSource();

            // Null or non-filterable fields get an empty list rather than null, so a loaded field
            // always has a Filters collection.
            if (this.LoadFiltersCommand.CanExecute(null))
            {
                this.LoadFiltersCommand.Execute();
            }
            else
            {
                this.Filters = new ItemsSource<FilterViewModel>();
            }
        }

        private Boolean UnloadCommandCanExecute(Object param)
        {
            return true;
        }

        private void UnloadCommandExecute(Object param)
        {
            this.IsChecked = false;

            // Null when Unload runs without a prior Load or runs twice, and the check keeps Unload
            // repeatable. Cancel comes before Dispose so a running LoadItems sees the
            // cancellation. Setting null afterwards stops a later Unload from touching a disposed
            // source.
            if (this.CancellationTokenSource != null)
            {
                this.CancellationTokenSource.Cancel();
                this.CancellationTokenSource.Dispose();
                this.CancellationTokenSource = null;
            }

            // Filters is null only while unloaded. Load replaces it.
            this.Filters = null;
        }

        private Boolean LoadFiltersCommandCanExecute(Object param)
        {
            if (this.SPField != null)
            {
                if (this.SPField.Filterable)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Lists every value of this field that the other active filters still allow. The result
        /// reaches Filters only through command.OnCompleted.
        /// </summary>
        private void LoadFiltersCommandExecute(Object param)
        {
            var command = this.LoadFiltersCommand;
            var view = this.View;
            var list = view.List.SPList;
            var spView = view.SPView;
            var spField = this.SPField;
            var spQuery = this.View.Query.GetSPQuery(false, false, true, true, true);

            // This removes all previous generated filters for the current column being filtered,
            // and allows a new list of filter values to be generated using only the contraints
            // of the other filters for filtering the content items.
            for (var index = spQuery.WhereFields.Count - 1; index > -1; index--)
            {
                // Walking from the end means a removal never shifts an entry that has not been
                // visited yet. Default and frozen conditions stay even when they target this
                // field, so only user conditions on this column are dropped.
                if (spQuery.WhereFields[index].IsDefault == false && spQuery.WhereFields[index].IsFrozen == false)
                {
                    if (spQuery.WhereFields[index].Field.InternalName == spField.InternalName)
                    {
                        spQuery.WhereFields.Remove(spQuery.WhereFields[index]);
                    }
                }
            }

            // Ascending order on this field returns the values sorted. CreateFilters keeps that
            // order for single-value fields.
            spQuery.OrderByFields.Add(new SPQueryOrderByField { Field = spField, Ascending = true });

            var queryOptions = new SPQueryOptions();
            // Restricts the lookup to the folder currently navigated to.
            queryOptions.Folder = list.NavigationModel.Url;

            var viewFields = new SPFieldCollection();

            // Only this field is requested, because only its values feed the filter list.
            viewFields.Add(spField);
            
            // No practical row cap: every matching item is fetched so that no value is missing
            // from the list. No paging position is passed.
            const Int32 MAX_ITEMS_LIMIT = Int32.MaxValue;
            const String ITEM_COLLECTION_POSITION = null;
            // Requires Load to have run, because CancellationTokenSource is null after Unload.
            var spFilterItemCollection = view.ListService.LoadItems(list, spView, spQuery, queryOptions, viewFields, MAX_ITEMS_LIMIT.ToString(), ITEM_COLLECTION_POSITION, this.CancellationTokenSource.Token);
            var filters = this.CreateFilters(spFilterItemCollection);
            
            command.OnCompleted(this.LoadFiltersCommandOnExecuted, filters);
        }

        private void LoadFiltersCommandOnExecuted(ItemsSource<FilterViewModel> filters)
        {
            this.Filters = filters;
        }

        private void LoadFiltersCommandOnError(Exception error)
        {
            // Errors are only logged, and Filters keeps its previous value.
            Logger.Current.Log(error.ToString(), Category.General, Priority.High);
        }


        private Boolean AddFilterCommandCanExecute(Object param)
        {
            // Any FilterViewModel enables the command. Its RawValue is checked in Execute.
            return param is FilterViewModel;
        }

        private void AddFilterCommandExecute(Object param)
        {
            try
            {
                var filter = param as FilterViewModel;

                if (filter != null)
                {
                    // A null RawValue adds nothing and leaves IsFiltered unchanged.
                    if (filter.RawValue != null)
                    {
                        if (this.View != null)
                        {
                            if (this.View.Query != null)
                            {
                                this.IsFiltered = true;

                                this.View.Query.AddUserWhereField(this.SPField, filter);
                                this.View.Clear(true, true, false, false, false, false, true);

                                // IsBusy is set only when a reload actually starts, so a disabled
                                // LoadItemsCommand never leaves the view marked busy.
                                if (this.View.LoadItemsCommand.CanExecute(null))
                                {
                                    this.View.IsBusy = true;
                                    this.View.LoadItemsCommand.Execute();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception error)
            {
                // Failures are logged and swallowed, so they do not propagate out of the command.
                Logger.Current.Log(error.ToString(), Category.General, Priority.High);
            }
        }

        private Boolean RemoveFilterCommandCanExecute(Object param)
        {
            if (this.SPField != null)
            {
                if (this.SPField.Filterable)
                {
                    // Removing needs at least one user condition on this field.
                    if (this.IsFiltered)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private void RemoveFilterCommandExecute(Object param)
        {
            var filter = param as FilterViewModel;

            if (filter != null)
            {
                if (this.View != null)
                {
                    if (this.View.Query != null)
                    {
                        this.View.Query.RemoveUserWhereField(this.SPField, filter);
                        // Recomputed instead of set to false, because other values of this field
                        // may still be filtered.
                        this.IsFiltered = this.View.Query.ContainsUserWhereFields(this.SPField);

                        this.View.Clear(true, true, false, false, false, false, false);

                        if (this.View.LoadItemsCommand.CanExecute(null))
                        {
                            this.View.IsBusy = true;
                            this.View.LoadItemsCommand.Execute();
                        }
                    }
                }
            }
        }

        private Boolean ClearFiltersCommandCanExecute(Object param)
        {
            return this.IsFiltered;
        }

        private void ClearFiltersCommandExecute(Object param)
        {
            if (this.View != null)
            {
                if (this.View.Query != null)
                {
                    // Every user condition for this field is removed at once, so IsFiltered can be
                    // cleared unconditionally.
                    this.IsFiltered = false;

                    this.View.Query.RemoveUserWhereFields(this.SPField);

                    this.View.Clear(true, true, false, false, false, false, false);

                    if (this.View.LoadItemsCommand.CanExecute(null))
                    {
                        this.View.IsBusy = true;
                        this.View.LoadItemsCommand.Execute();
                    }
                }
            }
        }
        private Boolean SortCommandCanExecute(Object param)
        {
            var ascendingOrder = false;

            if (param != null)
            {
                // Accepts any parameter whose text parses as a Boolean, for example the string
                // "True" or a bool false. Null or any other text disables sorting.
                if (Boolean.TryParse(param.ToString(), out ascendingOrder))
                {
                    return true;
                }
            }

            return false;
        }

        private void SortCommandExecute(Object param)
        {
            this.View.IsBusy = true;

            // Parse rather than TryParse relies on CanExecute having already accepted the
            // parameter.
            var ascendingOrder = Boolean.Parse(param.ToString());

            // Every column's sort flags are cleared first, so only one column shows as sorted.
            // Each entry in View.Fields must be a FieldViewModel, or the cast throws.
            foreach (FieldViewModel field in this.View.Fields)
            {
                field.IsSortedInAscendingOrder = false;
                field.IsSortedInDescendingOrder = false;
            }

            // Exactly one of the two flags ends up true for this field.
            this.IsSortedInAscendingOrder = ascendingOrder;
            this.IsSortedInDescendingOrder = !ascendingOrder;

            this.View.Query.AddOrderByField(this.SPField, ascendingOrder);
            this.View.Clear(true, true, false, false, false, false, false);

            if (this.View.LoadItemsCommand.CanExecute(null))
            {
                this.View.LoadItemsCommand.Execute();
            }
        }

        /// <summary>
        /// Create an <see cref="System.Collections.Generic.IEnumerable"/> of <see cref="FilterViewModel"/> items for this
        /// ViewField using the specified <see cref="ISPItemCollection"/>.
        /// </summary>
        /// <param name="spItems">An <see cref="ISPItemCollection"/> that represents the SharePoint list items that are used to create filter values for this ViewField.</param>
        /// <returns>An <see cref="System.Collections.Generic.IEnumerable"/> of <see cref="FilterViewModel"/> items for this ViewField.</returns>
        private ItemsSource<FilterViewModel> CreateFilters(ISPItemCollection spItems)
        {
            // List of all items without duplicates.
            var distinctFilters = new ItemsSource<FilterViewModel>();
            
            // List of all uniquely named columns to prevent duplicates.
            var distinctSPItems = new SortedDictionary<Tuple<Object>, ISPItem>();

            var spField = this.SPField;
            var spInternalFieldName = this.SPField.InternalName;
            
            // Each distinct value yields one FilterViewModel, in the order it is first met. The
            // dictionary only records which keys have been seen; the item stored against a key is
            // never read.
            foreach (var spItem in spItems)
            {
                var fieldValue = spItem[spInternalFieldName];

                if (spField.IsMultiValueField)
                {
                    // Multi-value fields yield one filter per value, and the display text also
                    // serves as the filter value.
                    var spFilters = spField.GetFilterDisplayValue(this.View.List.SPList, this.View.SPView, spItem, fieldValue) as List<String>;

                    // A null result, or one that is not a List<String>, becomes a single empty
                    // entry, so items without values still produce a blank filter.
                    if (spFilters == null)
                    {
                        spFilters = new List<String> { String.Empty };
                    }

                    foreach (var spFilter in spFilters)
                    {
                        var value = spFilter;
                        var filter = spFilter;
                        var tuple = new Tuple<Object>(spFilter);

                        if (distinctSPItems.ContainsKey(tuple) == false)
                        {
                            // Starts checked when the query already filters on this value.
                            var filterViewModel = new FilterViewModel(value, filter, this.View.Query.ContainsUserWhereField(this.SPField, value));

                            distinctFilters.Add(filterViewModel);
                            distinctSPItems.Add(tuple, spItem);
                        }
                    }
                }
                else
                {
                    // Single-value fields keep separate display and raw values. Distinctness is
                    // decided by the raw value, so two values with the same text stay separate.
                    var filter = spField.GetFilterDisplayValue(this.View.List.SPList, this.View.SPView, spItem, fieldValue);
                    var value = spField.GetFilterValue(this.View.List.SPList, this.View.SPView, spItem, fieldValue);
                    // SortedDictionary orders its Tuple keys by comparing the wrapped values, so
                    // the values must be comparable with each other. Values of mixed types throw
                    // here.
                    var tuple = new Tuple<Object>(value);

                    if (distinctSPItems.ContainsKey(tuple) == false)
                    {
                        var filterViewModel = new FilterViewModel(value, filter, this.View.Query.ContainsUserWhereField(this.SPField, value));

                        distinctFilters.Add(filterViewModel);
                        distinctSPItems.Add(tuple, spItem);
                    }
                }
            }

            // Only multi-value lists are re-sorted by text, because single-value ones already
            // arrive in the query's ascending order. If ordering throws, the list is returned
            // unsorted. For example, items holding "b;a" and "a" give the filters a, b.
            try
            {
                if (spField.IsMultiValueField)
                {
                    var filters = from item in distinctFilters
                                  orderby item.FormattedValue
                                  select item;

                    var orderedFilters = new ItemsSource<FilterViewModel>();

                    foreach (var item in filters)
                    {
                        orderedFilters.Add(item);
                    }

                    distinctFilters = orderedFilters;
                }
            }
            catch
            {
            }

            return distinctFilters;
        }
    }
}
