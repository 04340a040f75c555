using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace DALTETEC.GARSALIX.Infrastructure.Office.TaskPanes
{
    /// <summary>
    /// The ActiveX control Office creates as the content of the add-in's custom task pane
    /// (ProgId <c>DALTETEC.GARSALIX.Infrastructure.Office.TaskPanes.TaskPane</c>); it hosts a WPF child.
    /// </summary>
    [ComVisible(true)]
    [Guid("4935FEB6-38E8-4E51-A161-99260E526729")]
    [ProgId("DALTETEC.GARSALIX.Infrastructure.Office.TaskPanes.TaskPane")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class TaskPane : UserControl
    {
        #region Fields

        private readonly ElementHost elementHost;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskPane" /> class.
        /// </summary>
        public TaskPane()
        {
            this.elementHost = new ElementHost();
            this.elementHost.Dock = DockStyle.Fill;
            this.Controls.Add(this.elementHost);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the WPF element shown in the task pane.
        /// </summary>
        public UIElement Child
        {
            get { return this.elementHost.Child; }
            set { this.elementHost.Child = value; }
        }

        #endregion
    }
}
