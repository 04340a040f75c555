/*
 * Plain data holder for a view's name, title, default and hidden flags, and raw schema XML.
 */
namespace DALTETEC.GARSALIX.SharePoint.Sx
{
    public class SxView
    {
        public string Name { get; set; }

        public string Title { get; set; }

        public bool DefaultView { get; set; }

        public bool Hidden { get; set; }

        public string SchemaXml { get; set; }
    }
}
