namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a recent document containing various properties.
    /// </summary>
    public class SPRecentDocument :ISPRecentDocument
    {
        #region Private Fields

        private IDictionary<string, object> properties;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public SPRecentDocument()
        {
            properties = new Dictionary<string, object>();
        }

        /// <summary>
        /// Constructor with properties.
        /// </summary>
        /// <param name="properties">Current recent document properties</param>
        public SPRecentDocument(Dictionary<string, object> properties)
        {
            // The dictionary is kept by reference, so writes through the indexer also change the
            // caller's dictionary. A null argument makes later member access throw.
            this.properties = properties;
        }

        #endregion


        #region Public Properties

        public ISPResource DocIconResource { get; set; }

        /// <summary>
        /// Gets the property names of this item.
        /// </summary>
        public ICollection<String> PropertyNames
        {
            get { return this.properties.Keys; }
        }

        /// <summary>
        /// Gets property by a specific name.
        /// </summary>
        /// <param name="propertyName">The name of the property to look for.</param>
        /// <returns>A property.</returns>
        public object this[string propertyName]
        {
            get
            {
                // A missing name returns null, the same as a name stored with a null value.
                if (this.properties.ContainsKey(propertyName)) {
                    return this.properties[propertyName];
                }
                return null;
            }
            set
            {
                // Setting either adds or overwrites, so it never throws on a duplicate name. A
                // null name throws.
                if (this.properties.ContainsKey(propertyName)) {
                    this.properties[propertyName] = value;
                } else {
                    this.properties.Add(propertyName, value);
                }
            }
        }
        #endregion
    }
}
