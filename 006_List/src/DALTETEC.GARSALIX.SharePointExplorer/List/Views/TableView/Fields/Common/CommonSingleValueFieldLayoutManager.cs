/*
 * Supplies the column-width query for common single-value fields by overriding the
 * FieldLayoutManager version and handing every argument straight to it. The desired width and the
 * handled flag are therefore exactly what the base class computes for the same view, field and
 * width limits.
 */
using global::System;
using global::System.Linq;
using global::System.Collections;
using global::System.Collections.Generic;
using global::System.Text;
using global::System.Windows;
using global::System.Windows.Media;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Fields.Common
{
    public class CommonSingleValueFieldLayoutManager : FieldLayoutManager
    {
        #region CTOR
        public CommonSingleValueFieldLayoutManager()
            : base()
        {
        }
        #endregion

        #region METHODS
        #region GetDesiredTableViewColumnWidth
        public override void GetDesiredTableViewColumnWidth(IViewContext viewContext,
                                                            IFieldContext fieldContext,
                                                            double minWidth,
                                                            double maxWidth,
                                                            out double desiredWidth,
                                                            out bool handled)
        {
            // Both out parameters must be assigned before the method returns; forwarding them to
            // the base call satisfies that, so any custom sizing added here would have to assign
            // both itself.
            base.GetDesiredTableViewColumnWidth(viewContext, 
                                                fieldContext, 
                                                minWidth, 
                                                maxWidth, 
                                                out desiredWidth, 
                                                out handled);
        }
        #endregion
        #endregion
    }
}
