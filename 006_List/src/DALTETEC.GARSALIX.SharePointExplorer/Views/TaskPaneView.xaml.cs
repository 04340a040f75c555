/*
 * Task pane content that binds to itself: it takes the application context from the service
 * locator and exposes it through Context for XAML bindings. It also answers true for KeepAlive.
 */
using System.Windows;
using DALTETEC.GARSALIX.Infrastructure.Controls;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.Views
{
    /// <summary>
    /// Interaction logic for TaskPaneView.xaml
    /// </summary>
    public partial class TaskPaneView : BorderlessUserControl, ICompositeContentLifetime
    {
        #region Properties

        public IAppContext Context { get; private set; }

        #endregion

        #region Constructors

        public TaskPaneView()
        {
            // Requests the concrete AppContext type, not IAppContext. Context is assigned only
            // here.
            this.Context = ServiceLocator.Current.GetInstance<AppContext>();
            // Bindings reach the context through this.Context.
            this.DataContext = this;
            this.InitializeComponent();
        }

        #endregion

        #region ICompositeContentLifetime

        public bool KeepAlive
        {
            // Constant; it does not depend on the view's state.
            get { return true; }
        }
        #endregion
    }
}
