/*
 * Subclasses FieldLayoutManager without changing its behavior. The constructor adds nothing, and
 * the width override passes the same arguments to the base calculation, so its results match the
 * base class.
 */
using System;
using System.Windows;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Fields.LinkFilename
{
  public class LinkFilenameFieldLayoutManager : FieldLayoutManager
  {
    #region Contructors
    public LinkFilenameFieldLayoutManager()
      : base()
    {
    
    }
    #endregion

    public override void GetDesiredTableViewColumnWidth(IViewContext viewContext, IFieldContext fieldContext, Double minWidth, Double maxWidth, out Double desiredWidth, out Boolean handled)
    {
      base.GetDesiredTableViewColumnWidth(viewContext, fieldContext, minWidth, maxWidth, out desiredWidth, out handled);
    }
  }
}
