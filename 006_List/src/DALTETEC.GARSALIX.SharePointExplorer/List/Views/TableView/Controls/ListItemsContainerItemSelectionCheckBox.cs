/*
 * Declares an empty CheckBox subclass that adds no members or behavior of its own.
 */
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Controls
{
  public class ListItemsContainerItemSelectionCheckBox : CheckBox
  {
  }
}
