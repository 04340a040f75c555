namespace DALTETEC.GARSALIX.SharePoint.Client.Controls
{
    using SHDocVw;

    public partial class BrowserBase
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Keeps the ActiveX control once it is created and hooks its BeforeNavigate2 and NewWindow3 events.
        /// </summary>
        /// <param name="nativeActiveXObject">The underlying ActiveX control.</param>
        protected override void AttachInterfaces(object nativeActiveXObject)
        {
            base.AttachInterfaces(nativeActiveXObject);

            this.InternetExplorer = nativeActiveXObject as InternetExplorer;
            if (this.InternetExplorer != null)
            {
                this.InternetExplorer.BeforeNavigate2 += this.InternetExplorer_BeforeNavigate2;
                this.InternetExplorer.NewWindow3 += this.InternetExplorer_NewWindow3;
            }
        }

        /// <summary>
        /// Unhooks the events of the ActiveX control before it is released.
        /// </summary>
        protected override void DetachInterfaces()
        {
            if (this.InternetExplorer != null)
            {
                this.InternetExplorer.BeforeNavigate2 -= this.InternetExplorer_BeforeNavigate2;
                this.InternetExplorer.NewWindow3 -= this.InternetExplorer_NewWindow3;
                this.InternetExplorer = null;
            }

            base.DetachInterfaces();
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
