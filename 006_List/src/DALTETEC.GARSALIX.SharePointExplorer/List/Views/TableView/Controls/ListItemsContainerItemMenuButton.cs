/*
 * Declares a Button subclass that adds nothing beyond an empty public constructor.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Controls
{
    public class ListItemsContainerItemMenuButton : Button
    {
        #region Public Members

        public ListItemsContainerItemMenuButton()
        {
        }

        #endregion
    }
}
