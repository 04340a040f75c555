namespace DALTETEC.GARSALIX.SharePointExplorer.List.Fields
{
    /// <summary>
    /// The display value of a hyperlink or picture field: its address and its description.
    /// </summary>
    public class UrlFieldDisplayValue : FieldDisplayValue
    {
        /// <summary>
        /// Gets or sets the address of the link or picture.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets the description (the address itself when the value has none).
        /// </summary>
        public string Description { get; set; }

        public override string ToString()
        {
            // Never returns null.
            return this.Description ?? string.Empty;
        }
    }
}
