/*
 * Code-behind for the help page: it loads its markup and reports fixed page metadata through
 * IModernPageView, with index 3, the title "Help" and KeepAlive always true, so none of these
 * change at run time.
 */
namespace DALTETEC.GARSALIX.SharePointExplorer.Help
{
    using DALTETEC.GARSALIX.Infrastructure.Controls;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public partial class HelpView : UserControl, IModernPageView
    {
        public HelpView()
        {
            InitializeComponent();
        }

        #region IModernPageView Members

        public int Index
        {
            get
            {
                return 3;
            }
        }

        public bool KeepAlive
        {
            get { return true; }
        }

        public string Title
        {
            get { return "Help"; }
        }
        #endregion IModernPageView Members
    }
}
