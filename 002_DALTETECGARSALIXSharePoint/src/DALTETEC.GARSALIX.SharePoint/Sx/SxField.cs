namespace DALTETEC.GARSALIX.SharePoint.Sx
{
    /// <summary>
    /// Plain holder for a field's names and schema. InternalName has a private setter, so it is
    /// fixed by the three-argument constructor; the parameterless constructor leaves it null, and
    /// only this class can set it.
    /// </summary>
    public class SxField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SxField"/> class.
        /// </summary>
        public SxField()
        { }
       
        /// <summary>
        /// Initializes a new instance of the <see cref="SxField"/> class.
        /// </summary>
        public SxField(string internalName,string displayName,string schemaXml)
        {
            InternalName = internalName;
            DisplayName = displayName;
            SchemaXml = schemaXml;
        }


        /// <summary>
        /// Gets the internal name.
        /// </summary>
        /// <value>The internal name.</value>
        public string InternalName { get; private set; }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the schema XML.
        /// </summary>
        /// <value>The schema XML.</value>
        public string SchemaXml { get; set; }
    }
}
