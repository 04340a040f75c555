/*
 * Turns a list query into editable, observable parts and builds new queries from them. The
 * constructor copies the given query's group-by fields, order-by fields and default where fields
 * into separate collections; user filters and search filters start empty and are added later.
 * GetSPQuery then assembles a fresh query from whichever collections the caller asks for. Where
 * fields of the given query that are not marked default are not copied into any collection, so
 * they never appear in a built query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALTETEC.GARSALIX.Infrastructure;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;
using DALTETEC.GARSALIX.SharePointExplorer.List.Fields;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels
{
    public class QueryViewModel : ViewModel
    {
        private ISPQuery spQuery;
        /// <summary>
        /// Each collection holds view models around query parts; the query objects inside them are
        /// what GetSPQuery later collects.
        /// </summary>
        private ItemsSource<QueryGroupByFieldViewModel> groupByFields;
        private ItemsSource<QueryOrderByFieldViewModel> orderByFields;
        private ItemsSource<QueryWhereFieldViewModel> defaultWhereFields;
        /// <summary>
        /// User where fields are added from filter view models, search where fields from
        /// AddSearchWhereField; both start empty.
        /// </summary>
        private ItemsSource<QueryWhereFieldViewModel> userWhereFields;
        private ItemsSource<QueryWhereFieldViewModel> searchWhereFields;

        public QueryViewModel(ISPQuery spQuery)
        {
            // The collections must exist before SetProperties runs, because it adds into them.
            this.groupByFields = new ItemsSource<QueryGroupByFieldViewModel>();
            this.orderByFields = new ItemsSource<QueryOrderByFieldViewModel>();
            this.defaultWhereFields = new ItemsSource<QueryWhereFieldViewModel>();
            this.userWhereFields = new ItemsSource<QueryWhereFieldViewModel>();
            this.searchWhereFields = new ItemsSource<QueryWhereFieldViewModel>();

            this.SPQuery = spQuery;
            // Needs a non-null query, since its group-by, order-by and where collections are read
            // at once.
            this.SetProperties();
        }

        #region Public properties and methods
        public ISPQuery SPQuery
        {
            get { return this.spQuery; }
            set
            {
                // Notifies only when a different query object is assigned; setting it does not
                // reload the collections, which are filled once by the constructor.
                if (this.spQuery != value)
                {
                    this.spQuery = value;
                    this.NotifyPropertyChanged("SPQuery");
                }
            }
        }

        public ItemsSource<QueryGroupByFieldViewModel> GroupByFields
        {
            get { return groupByFields; }
            set
            {
                // A change notice is raised only when a different collection object is assigned,
                // not when items inside it change.
                if (groupByFields != value)
                {
                    groupByFields = value;
                    NotifyPropertyChanged("GroupByFields");
                }
            }
        }

        public ItemsSource<QueryOrderByFieldViewModel> OrderByFields
        {
            get { return orderByFields; }
            set
            {
                if (orderByFields != value)
                {
                    orderByFields = value;
                    NotifyPropertyChanged("OrderByFields");
                }
            }
        }

        public ItemsSource<QueryWhereFieldViewModel> DefaultWhereFields
        {
            get { return defaultWhereFields; }
            set
            {
                if (defaultWhereFields != value)
                {
                    defaultWhereFields = value;
                    NotifyPropertyChanged("DefaultWhereFields");
                }
            }
        }

        public ItemsSource<QueryWhereFieldViewModel> SearchWhereFields
        {
            get { return searchWhereFields; }
            set
            {
                if (searchWhereFields != value)
                {
                    searchWhereFields = value;
                    NotifyPropertyChanged("SearchWhereFields");
                }
            }
        }

        public ItemsSource<QueryWhereFieldViewModel> UserWhereFields
        {
            get { return userWhereFields; }
            set
            {
                if (userWhereFields != value)
                {
                    userWhereFields = value;
                    NotifyPropertyChanged("UserWhereFields");
                }
            }
        }

        /// <summary>
        /// Callers choose which parts to include; for example, passing false for user where fields
        /// yields the query without the column filters applied.
        /// </summary>
        public ISPQuery GetSPQuery(Boolean includeGroupByFields, Boolean includeOrderByFields, 
                                   Boolean includeDefaultWhereFields, Boolean includeUserWhereFields, Boolean includeSearchWhereFields)
        {
            // A new query object is built on each call; the collections are only read.
            var spQuery = new DALTETEC.GARSALIX.SharePoint.Client.Models.SPQuery();

            // Skipped group-by and order-by parts keep whatever the new query starts with, while
            // where fields are always assigned, possibly as an empty collection.
            if (includeGroupByFields)
                spQuery.GroupByFields = this.GetSPQueryGroupByFields();

            if (includeOrderByFields)
                spQuery.OrderByFields = this.GetSPQueryOrderByFields();

            spQuery.WhereFields = this.GetSPWhereFields(includeDefaultWhereFields, includeUserWhereFields, includeSearchWhereFields);

            return spQuery;
        }

        /// <summary>
        /// Add an order by field, that means to order the fields that are displayed.
        /// </summary>
        /// <param name="spField">sharepoint field</param>
        public void AddOrderByField(ISPField spField, Boolean ascending)
        {
            // Only one order by field is allowed.
            this.OrderByFields.Clear();

            // Add the order by field, which means it's the field used to order the result.
            this.OrderByFields.Add(new QueryOrderByFieldViewModel(new SPQueryOrderByField()
            {
                Ascending = ascending,
                Field = spField
            }));
        }

        /// <summary>
        /// Add a user "where" field, that means another where field that the default ones. Used it to filter the view.
        /// </summary>
        public void AddUserWhereField(ISPField spField, FilterViewModel filter)
        {
            // Defaults are an Or filter on text with an equality test; the value stays empty when
            // the filter has no raw value.
            String logic = "Or";
            String type = "Text";
            String expression = "Eq";
            String value = String.Empty;

            // Status columns compare as ModStat instead of Text.
            if (spField.Type == SPFieldType.Status)
            {
                type = "ModStat";
            }

            // The raw value's string form becomes the stored value, so a number 5 is stored as
            // "5".
            if (filter.RawValue != null)
                value = filter.RawValue.ToString();

            // A blank value keeps Eq even on a multi-value column.
            if (spField.IsMultiValueField && !String.IsNullOrWhiteSpace(value))
            {
                expression = "Contains";
            }

            // This runs after the multi-value check, so a lookup column always ends with Eq: a
            // multi-value lookup filtered on 5 first gets Contains, then Eq.
            if (spField.Type == SPFieldType.Lookup)
            {
                expression = "Eq";
            }

            // Each call appends a new where field with no check for an equal one;
            // ContainsUserWhereField can be used first to avoid duplicates.
            this.UserWhereFields.Add(new QueryWhereFieldViewModel(new SPQueryWhereField(logic, spField, type, expression, value, String.Empty)));
        }

        /// <summary>
        /// True when any user where field targets this field, whatever its value.
        /// </summary>
        public Boolean ContainsUserWhereFields(ISPField spField)
        {
            Boolean result = false;

            foreach (QueryWhereFieldViewModel whereField in this.UserWhereFields)
            {
                // Fields are matched by reference, so a different object describing the same
                // column does not count.
                if (whereField.SPQueryWhereField.Field == spField)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        public Boolean ContainsUserWhereField(ISPField spField, Object filterValue)
        {
            Boolean result = false;

            foreach (QueryWhereFieldViewModel whereField in this.UserWhereFields)
            {
                if (whereField.SPQueryWhereField.Field != spField)
                    continue;

                // A non-null filter value matches case-insensitively on its string form, so "Open"
                // matches a stored "open"; a null filter value matches only an empty or missing
                // stored value.
                if (filterValue != null)
                {
                    if (whereField.SPQueryWhereField.Value.Equals(filterValue.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        result = true;
                        break;
                    }
                }
                else
                {
                    if (String.IsNullOrEmpty(whereField.SPQueryWhereField.Value))
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Removes every user where field on this field, whatever its value.
        /// </summary>
        public void RemoveUserWhereFields(ISPField spField)
        {
            // Walks backwards so RemoveAt does not shift entries that are still to be visited.
            for (int index = this.UserWhereFields.Count - 1; index > -1; index--)
            {
                QueryWhereFieldViewModel whereField = this.UserWhereFields[index];
                if (whereField.SPQueryWhereField.Field == spField)
                {
                    this.UserWhereFields.RemoveAt(index);
                }
            }
        }

        public void RemoveUserWhereField(ISPField spField, FilterViewModel filter)
        {
            // The backwards walk plus break removes just the last matching entry, using the same
            // value rules as ContainsUserWhereField; other entries with an equal value stay.
            for (int index = this.UserWhereFields.Count - 1; index > -1; index--)
            {
                QueryWhereFieldViewModel whereField = this.UserWhereFields[index];
                if (whereField.SPQueryWhereField.Field == spField)
                {
                    if (filter.RawValue != null)
                    {
                        if (whereField.SPQueryWhereField.Value.Equals(filter.RawValue.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            this.UserWhereFields.RemoveAt(index);
                            break;
                        }
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(whereField.SPQueryWhereField.Value))
                        {
                            this.UserWhereFields.RemoveAt(index);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Add a search "where" field, that means another where field that the default ones. Used it to filter the view.
        /// </summary>
        /// <param name="spQueryWhereField">The where field to add; it is frozen before being added.</param>
        public void AddSearchWhereField(ISPQueryWhereField spQueryWhereField)
        {
            spQueryWhereField.IsFrozen = true;
            this.SearchWhereFields.Add(new QueryWhereFieldViewModel(spQueryWhereField));
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Called once by the constructor; fills the group-by, order-by and default where
        /// collections from SPQuery.
        /// </summary>
        private void SetProperties()
        {
            this.CreateGroupByFields(this.SPQuery.GroupByFields);
            this.CreateOrderByFields(this.SPQuery.OrderByFields);
            this.CreateDefaultWhereFields(this.SPQuery.WhereFields);
        }

        private void CreateGroupByFields(ISPQueryGroupByFieldCollection spQueryGroupByFields)
        {
            foreach (ISPQueryGroupByField groupByField in this.SPQuery.GroupByFields)
            {
                this.GroupByFields.Add(new QueryGroupByFieldViewModel(groupByField));
            }
        }

        private ISPQueryGroupByFieldCollection GetSPQueryGroupByFields()
        {
            // Copies the query parts out of the view models in their current collection order.
            var spQueryGroupByFields = new SPQueryGroupByFieldCollection();

            foreach (var item in this.GroupByFields)
            {
                spQueryGroupByFields.Add(item.SPQueryGroupByField);
            }

            return spQueryGroupByFields;
        }

        private void CreateOrderByFields(ISPQueryOrderByFieldCollection spQueryOrderByFields)
        {
            foreach (ISPQueryOrderByField orderByField in spQueryOrderByFields)
            {
                this.OrderByFields.Add(new QueryOrderByFieldViewModel(orderByField));
            }
        }

        private ISPQueryOrderByFieldCollection GetSPQueryOrderByFields()
        {
            var spQueryOrderByFields = new SPQueryOrderByFieldCollection();

            foreach (var item in this.OrderByFields)
            {
                spQueryOrderByFields.Add(item.SPQueryOrderByField);
            }

            return spQueryOrderByFields;
        }

        private void CreateDefaultWhereFields(ISPQueryWhereFieldCollection spQueryWhereFieldCollection)
        {
            foreach (ISPQueryWhereField whereField in this.SPQuery.WhereFields)
            {
                // The IsDefault flag decides membership: for a query with three where fields of
                // which one is default, DefaultWhereFields ends with one entry.
                if (whereField.IsDefault)
                {
                    this.DefaultWhereFields.Add(new QueryWhereFieldViewModel(whereField));
                }
            }
        }

        private void CreateSearchWhereFields(ISPQueryWhereFieldCollection spQueryWhereSearchFieldCollection)
        {

        }

        private ISPQueryWhereFieldCollection GetSPWhereFields(Boolean includeDefaultWhereFields, Boolean includeUserWhereFields, Boolean includeSearchWhereFields)
        {
            // Where fields are added in a fixed order: default, then user, then search, each in
            // collection order.
            var spQueryWhereFields = new SPQueryWhereFieldCollection();

            if (includeDefaultWhereFields)
            {
                foreach (var item in this.DefaultWhereFields)
                {
                    spQueryWhereFields.Add(item.SPQueryWhereField);
                }
            }

            if (includeUserWhereFields)
            {
                foreach (var item in this.UserWhereFields)
                {
                    spQueryWhereFields.Add(item.SPQueryWhereField);
                }
            }

            if (includeSearchWhereFields)
            {
                foreach (var item in this.SearchWhereFields)
                {
                    spQueryWhereFields.Add(item.SPQueryWhereField);
                }
            }

            return spQueryWhereFields;
        }
        #endregion
    }
}
