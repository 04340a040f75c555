namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a filter of the where clause of a query.
    /// </summary>
    public interface ISPQueryWhereField
    {
        string WhereOperator { get; set; }

        ISPField Field { get; set; }

        string ValueType { get; set; }

        string ValueOperator { get; set; }

        string Value { get; set; }

        string ValueInnerXml { get; set; }

        string FormattedValue { get; set; }

        bool IsDefault { get; set; }

        bool IsFrozen { get; set; }

        /// <summary>
        /// This returns the filter as a string, unlike the collection's ToXml, which returns a
        /// node.
        /// </summary>
        string GetCAML();
    }
}
