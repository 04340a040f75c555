/*
 * Adds a visible line count and rich-text settings for multi-line text fields to the base field
 * contract.
 */
using DALTETEC.GARSALIX.SharePoint.Client.Models;
namespace DALTETEC.GARSALIX.SharePoint.Client
{
    public interface ISPFieldMultiLineText : ISPField
    {
        int NumLines { get; set; }
        bool RichText { get; set; }
        string RichTextMode { get; set; }
    }
}
