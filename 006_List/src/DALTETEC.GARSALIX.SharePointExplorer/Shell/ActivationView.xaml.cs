using System.Windows.Controls;
using DALTETEC.GARSALIX.Infrastructure.Composition;

namespace DALTETEC.GARSALIX.SharePointExplorer.Shell
{
    /// <summary>
    /// The view the application context shows when its service registration fails: the issue, the activation code and
    /// the commands to try again or to contact support.
    /// </summary>
    public partial class ActivationView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActivationView"/> class.
        /// </summary>
        public ActivationView()
        {
            // The view binds to the shared AppContext, not to an inherited DataContext. The
            // AppContext must be resolvable before this view is built.
            this.DataContext = ServiceLocator.Current.GetInstance<AppContext>();
            this.InitializeComponent();
        }
    }
}
