// Stand-in for the CSOM search and social classes (Microsoft.SharePoint.Client.Search.Query,
// Microsoft.SharePoint.Client.Social), with the members the SharePoint part calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Microsoft.SharePoint.Client.Search.Query
{
    public enum SortDirection
    {
        Ascending = 0,
        Descending = 1,
        FQLFormula = 2
    }

    /// <summary>A keyword query; sent as a parameter of SearchExecutor.ExecuteQuery.</summary>
    public class KeywordQuery : ClientValueObject
    {
        /// <summary>
        /// In CSOM, KeywordQuery is a client object whose property settings go to the server as
        /// separate actions. This stub instead derives from ClientValueObject, so every setting is
        /// written inline as a property of the ExecuteQuery parameter.
        /// </summary>
        public KeywordQuery(ClientRuntimeContext context)
        {
            this.Context = context;
            this.SortList = new SortCollection();
            this.SelectProperties = new StringCollection();
        }

        public ClientRuntimeContext Context { get; private set; }

        public string QueryText { get; set; }

        public string QueryTemplate { get; set; }

        public int RowLimit { get; set; }

        public bool EnableSorting { get; set; }

        public bool TrimDuplicates { get; set; }

        public bool BypassResultTypes { get; set; }

        public SortCollection SortList { get; private set; }

        public StringCollection SelectProperties { get; private set; }

        internal override string TypeId { get { return "Microsoft.SharePoint.Client.Search.Query.KeywordQuery"; } }

        internal override void WriteProperties(XmlWriter writer)
        {
            WriteProperty(writer, "QueryText", this.QueryText);
            WriteProperty(writer, "QueryTemplate", this.QueryTemplate);
            WriteProperty(writer, "RowLimit", this.RowLimit);
            WriteProperty(writer, "EnableSorting", this.EnableSorting);
            WriteProperty(writer, "TrimDuplicates", this.TrimDuplicates);
            WriteProperty(writer, "BypassResultTypes", this.BypassResultTypes);
            List<string> sorts = new List<string>();
            foreach (KeyValuePair<string, SortDirection> sort in this.SortList.Items)
            {
                sorts.Add(sort.Key + ":" + (sort.Value == SortDirection.Descending ? "descending" : "ascending"));
            }
            WriteProperty(writer, "SortList", sorts);
            WriteProperty(writer, "SelectProperties", this.SelectProperties.Items);
        }
    }

    public class SortCollection
    {
        internal readonly List<KeyValuePair<string, SortDirection>> Items = new List<KeyValuePair<string, SortDirection>>();

        public void Add(string strProperty, SortDirection direction)
        {
            this.Items.Add(new KeyValuePair<string, SortDirection>(strProperty, direction));
        }
    }

    public class StringCollection
    {
        internal readonly List<string> Items = new List<string>();

        public void Add(string property)
        {
            this.Items.Add(property);
        }
    }

    /// <summary>Runs keyword queries on the server.</summary>
    public class SearchExecutor : ClientObject
    {
        public SearchExecutor(ClientRuntimeContext context)
            : base(context, new ObjectPathConstructor(context, "Microsoft.SharePoint.Client.Search.Query.SearchExecutor"))
        {
        }

        public ClientResult<ResultTableCollection> ExecuteQuery(KeywordQuery query)
        {
            ClientResult<ResultTableCollection> result = new ClientResult<ResultTableCollection>();
            this.Context.AddAction(new MethodAction(this.Path, "ExecuteQuery", new object[] { query }, result.SetJson));
            return result;
        }
    }

    /// <summary>The result tables of a query ({"_Child_Items_": [...]} or an array).</summary>
    public class ResultTableCollection : IEnumerable<ResultTable>, IClientValueLoader
    {
        private readonly List<ResultTable> tables = new List<ResultTable>();

        void IClientValueLoader.Load(object json)
        {
            Dictionary<string, object> data = json as Dictionary<string, object>;
            object items = json;
            if (data != null && data.TryGetValue("_Child_Items_", out items) == false)
            {
                items = null;
            }

            IEnumerable list = items as IEnumerable;
            if (list == null)
            {
                return;
            }

            foreach (object tableJson in list)
            {
                Dictionary<string, object> tableData = tableJson as Dictionary<string, object>;
                if (tableData != null)
                {
                    this.tables.Add(new ResultTable(tableData));
                }
            }
        }

        public IEnumerator<ResultTable> GetEnumerator()
        {
            return this.tables.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.tables.GetEnumerator();
        }
    }

    public class ResultTable
    {
        private readonly List<IDictionary<string, object>> rows = new List<IDictionary<string, object>>();

        internal ResultTable(Dictionary<string, object> data)
        {
            object value;
            if (data.TryGetValue("TableType", out value) && value != null)
            {
                this.TableType = value.ToString();
            }

            if (data.TryGetValue("ResultRows", out value) && value is IEnumerable)
            {
                foreach (object row in (IEnumerable)value)
                {
                    Dictionary<string, object> rowData = row as Dictionary<string, object>;
                    if (rowData != null)
                    {
                        this.rows.Add(rowData);
                    }
                }
            }

            // This stub counts only the rows it kept. CSOM reads RowCount from the server's answer
            // and also exposes totals such as TotalRows, which this stub leaves out.
            this.RowCount = this.rows.Count;
        }

        public string TableType { get; private set; }

        public int RowCount { get; private set; }

        public IEnumerable<IDictionary<string, object>> ResultRows
        {
            get { return this.rows; }
        }
    }
}

namespace Microsoft.SharePoint.Client.Social
{
    [Flags]
    public enum SocialActorTypes
    {
        None = 0,
        Users = 1,
        Documents = 2,
        Sites = 4,
        Tags = 8,
        ExcludeContentWithoutFeeds = 268435456,
        IncludeGroupsSites = 536870912,
        WithinLast24Hours = 1073741824,
        All = 15
    }

    public enum SocialActorType
    {
        User = 0,
        Document = 1,
        Site = 2,
        Tag = 3
    }

    /// <summary>An actor the user follows.</summary>
    public class SocialActor
    {
        /// <summary>
        /// These properties have setters here and there are only four of them. In CSOM, SocialActor
        /// is a value whose properties are read-only and filled from the server's answer.
        /// </summary>
        public SocialActorType ActorType { get; set; }

        public string Name { get; set; }

        public string Uri { get; set; }

        public string Id { get; set; }
    }

    /// <summary>What the current user follows.</summary>
    public class SocialFollowingManager : ClientObject
    {
        public SocialFollowingManager(ClientRuntimeContext context)
            : base(context, new ObjectPathConstructor(context, "SP.Social.SocialFollowingManager"))
        {
        }

        public ClientResult<SocialActor[]> GetFollowed(SocialActorTypes types)
        {
            ClientResult<SocialActor[]> result = new ClientResult<SocialActor[]>();
            this.Context.AddAction(new MethodAction(this.Path, "GetFollowed", new object[] { types }, result.SetJson));
            return result;
        }
    }
}
