/*
 * Code-behind for the recent documents view, exposing a command that opens a document from a
 * hyperlink. The command is always enabled and passes its parameter, as a string, to the open
 * document service resolved from the service locator.
 */
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Open;
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.Workspace.Controls
{
    /// <summary>
    /// Interaction logic for RecentDocumentsViewContainer.xaml
    /// </summary>
    public partial class RecentDocumentsViewContainer : UserControl
    {
        public RecentDocumentsViewContainer()
        {
            InitializeComponent();

            this.OpenHyperlinkCommand = new Command(OpenHyperlinkCommandExecute, OpenHyperlinkCommandCanExecute);
        }

        public Command OpenHyperlinkCommand { get; private set; }

        private bool OpenHyperlinkCommandCanExecute(object param)
        {
            return true;
        }

        private void OpenHyperlinkCommandExecute(object param)
        {
            try
            {
                // A null parameter does nothing, a non-string parameter is passed on as null by
                // the as cast, and any exception from resolving or opening is ignored.
                if (param != null)
                {
                    var openService = ServiceLocator.Current.GetInstance<IOpenDocumentService>();
                    openService.OpenDocument(param as string);
                }
            }
            catch
            {
            }
        }
    }
}
