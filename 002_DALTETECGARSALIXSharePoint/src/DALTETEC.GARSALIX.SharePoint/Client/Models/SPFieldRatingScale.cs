using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    /// <summary>
    /// A field rating scale field.
    /// </summary>
    public class SPFieldRatingScale : SPField, ISPFieldRatingScale
    {
        /// <summary>
        /// Initializes a new instance of the SPFieldRatingScale.
        /// </summary>
        public SPFieldRatingScale()
        { 
        }
        /// <summary>
        /// Initializes a new instance of the SPFieldRatingScale.
        /// </summary>
        public SPFieldRatingScale(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField)
        {
            // This field reports GridChoice, so code that switches on Type treats it as a grid
            // choice.
            this.Type = SPFieldType.GridChoice;
        }
    }
}
