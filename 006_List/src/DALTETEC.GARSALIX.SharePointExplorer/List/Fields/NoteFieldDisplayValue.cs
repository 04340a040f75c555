namespace DALTETEC.GARSALIX.SharePointExplorer.List.Fields
{
    /// <summary>
    /// The display value of a multi-line text field: the whole plain text and its first non-empty line.
    /// </summary>
    public class NoteFieldDisplayValue : FieldDisplayValue
    {
        private string multiLineText;
        private string singleLineText;

        /// <summary>
        /// Gets or sets the whole plain text (shown when line breaks are allowed).
        /// </summary>
        public string MultiLineText
        {
            get
            {
                return this.multiLineText;
            }
            set
            {
                // Notifies only on a real change, so bindings are not refreshed for equal values.
                if (this.multiLineText != value)
                {
                    this.multiLineText = value;
                    this.NotifyPropertyChanged("MultiLineText");
                }
            }
        }

        /// <summary>
        /// Gets or sets the first non-empty line of the text (shown in single-line cells).
        /// </summary>
        public string SingleLineText
        {
            get
            {
                return this.singleLineText;
            }
            set
            {
                if (this.singleLineText != value)
                {
                    this.singleLineText = value;
                    this.NotifyPropertyChanged("SingleLineText");
                }
            }
        }

        public override string ToString()
        {
            // Never returns null, so a cell bound to the text always gets a string.
            return this.SingleLineText ?? string.Empty;
        }
    }
}
