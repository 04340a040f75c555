using System.Windows;
using System.Windows.Controls;
using DALTETEC.GARSALIX.Infrastructure.Composition;

namespace DALTETEC.GARSALIX.SharePointExplorer.Shell
{
    /// <summary>
    /// The content of the explorer's task pane: a container in which the application context shows its splash,
    /// its shell (the navigation) or its activation view.
    /// </summary>
    public partial class TaskPaneShellContextPanel : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TaskPaneShellContextPanel"/> class.
        /// </summary>
        public TaskPaneShellContextPanel()
        {
            // Every panel binds to the AppContext resolved from the service locator.
            this.Context = ServiceLocator.Current.GetInstance<AppContext>();
            this.DataContext = this.Context;
            this.InitializeComponent();

            // Registered after InitializeComponent because PART_Container exists only then. The
            // provider shows the splash, shell or activation view inside it.
            this.Context.Provider.RegisterContainer(this.PART_Container);
            // Unloading removes the container, so the provider stops placing views in a panel that
            // has left the tree.
            this.Unloaded += this.TaskPaneShellContextPanel_Unloaded;
        }

        /// <summary>
        /// Gets the application context.
        /// </summary>
        internal AppContext Context { get; private set; }

        private void TaskPaneShellContextPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Context.Provider.UnregisterContainer(this.PART_Container);
        }
    }
}
