using System.Windows.Controls;
using DALTETEC.GARSALIX.Infrastructure.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.Settings
{
    /// <summary>
    /// Interaction logic for UploadPage.xaml
    /// </summary>
    public partial class UploadPage : UserControl, IModernPageView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UploadPage"/> class. 
        /// </summary>
        public UploadPage()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Gets the index.
        /// </summary>
        public int Index
        {
            // Fixed index of this page among the settings pages.
            get { return 1; }
        }
        /// <summary>
        /// Gets a value indicating whether to keep the page alive. Setting to true will not notify the view model when the user navigates away. Setting to false will notify the view model when the user navigates away.
        /// </summary>
        public bool KeepAlive
        {
            // Always true, so per the KeepAlive contract the view model is not notified when the
            // user navigates away.
            get { return true; }
        }
        /// <summary>
        /// Gets the title.
        /// </summary>
        public string Title
        {
            get { return "Upload"; }
        }
    }
}
