/*
 * Code-behind for a table cell control whose OpenHyperlinkCommand hands its parameter to the list
 * feature service, which opens a document or folder.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.MVVM;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Controls
{
    /// <summary>
    /// Interaction logic for LinkFilenameFieldCellControl.xaml
    /// </summary>
    public partial class LinkFilenameFieldCellControl : UserControl
    {
        public LinkFilenameFieldCellControl()
        {
            this.InitializeComponent();

            this.OpenHyperlinkCommand = new Command(OpenHyperlinkCommandExecute, OpenHyperlinkCommandCanExecute);
        }

        public Command OpenHyperlinkCommand
        {
            get;
            private set;
        }

        private bool OpenHyperlinkCommandCanExecute(object param)
        {
            // Always enabled, because a null parameter is filtered out in the execute method
            // instead.
            return true;
        }

        private void OpenHyperlinkCommandExecute(object param)
        {
            try
            {
                if (param != null)
                {
                    // The service is looked up from the locator on every execution rather than
                    // held in a field.
                    IListFeatureService listFeatureService = ServiceLocator.Current.GetInstance<IListFeatureService>();
                    // The feature runs only if the service accepts this parameter. Any exception
                    // from the lookup or the run is swallowed, so a failed open leaves the cell
                    // unchanged.
                    if (listFeatureService.CanRunFeature("OpenDocumentOrFolderFeature", param))
                    {
                        listFeatureService.RunFeature("OpenDocumentOrFolderFeature", param);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
