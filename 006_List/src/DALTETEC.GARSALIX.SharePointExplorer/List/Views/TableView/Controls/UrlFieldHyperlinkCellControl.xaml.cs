/*
 * Code-behind for a table cell that shows a URL field as a hyperlink. It exposes a command that
 * the cell's markup can bind to. The command takes the clicked value, checks that it is an
 * absolute http or https address, and hands that address to Process.Start.
 */
using DALTETEC.GARSALIX.Infrastructure.Controls;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using System;
using System.Diagnostics;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Controls
{
    public partial class UrlFieldHyperlinkCellControl : BorderlessUserControl
    {
        #region Constructor

        public UrlFieldHyperlinkCellControl()
        {
            InitializeComponent();

            this.OpenHyperlinkCommand = new Command(OpenHyperlinkCommandExecute, OpenHyperlinkCommandCanExecute);
        }

        #endregion

        #region Properties

        public Command OpenHyperlinkCommand { get; private set; }

        #endregion

        #region Commands actions

        private bool OpenHyperlinkCommandCanExecute(object param)
        {
            return true;
        }

        private void OpenHyperlinkCommandExecute(object param)
        {
            // Every failure is swallowed, so a bad value or a failed launch leaves the grid
            // unchanged and raises nothing.
            try
            {
                Uri uri;
                // The parameter is parsed through ToString, so any object is accepted. Only
                // absolute URIs with an http or https scheme are passed on. A relative path, or a
                // scheme such as "file" or "mailto", does nothing.
                if (param != null &&
                    Uri.TryCreate(param.ToString(), UriKind.Absolute, out uri) &&
                    (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    Process process = new Process
                    {
                        EnableRaisingEvents = false,
                        StartInfo = new ProcessStartInfo(uri.AbsoluteUri)
                    };
                    process.Start();
                }
            }
            catch
            {
            }
        }

        #endregion
    }
}
