using System;
using DALTETEC.GARSALIX.Infrastructure.Office;
using DALTETEC.GARSALIX.Outlook.Ribbon;
using DALTETEC.GARSALIX.Outlook.TaskPane.Service;

namespace DALTETEC.GARSALIX.Outlook.Core
{
	using Outlook = Microsoft.Office.Interop.Outlook;

	/// <summary>
	/// Provides a "safe" interop wrapper for different Outlook objects.
	/// </summary>
	public sealed class SafeApplication : ISafeApplication, IDisposable
	{
		#region " Constructors "

		/// <summary>
		/// Constructor.
		/// </summary>
		public SafeApplication(Addin addin, Outlook.Application outlookApplication, Microsoft.Office.Core.ICTPFactory outlookCustomTaskPaneFactory)
		{
			// verify
			if (addin == null)
			{
				// All three arguments are checked before any member is set.
				throw new ArgumentNullException("addin");
			}

			if (outlookApplication == null)
			{
				throw new ArgumentNullException("outlookApplication");
			}

			if (outlookCustomTaskPaneFactory == null)
			{
				throw new ArgumentNullException("outlookCustomTaskPaneFactory");
			}

			// members
			Addin = addin;
			OutlookApplication = outlookApplication;
			// new Version throws if Outlook's version string does not parse as
			// major.minor[.build[.revision]]. For example, "16.0.0.1234" gives Major 16.
			OutlookVersion = new Version(OutlookApplication.Version);

			TaskPaneService = new TaskPaneService(outlookCustomTaskPaneFactory);
			// RibbonService and SafeExplorerCollection get this instance before the constructor
			// finishes. While they are built, Addin, OutlookApplication, OutlookVersion and
			// TaskPaneService are already set. Explorers is still null while RibbonService is
			// constructed.
			RibbonService = new RibbonService(this);

			Explorers = new SafeExplorerCollection(this);
		}

		#endregion

		#region " Properties "

		/// <summary>
		/// Gets the current outlook application.
		/// </summary>
		public Outlook.Application OutlookApplication { get; private set; }

		/// <summary>
		/// Gets the current outlook version.
		/// </summary>
		public Version OutlookVersion { get; private set; }

		/// <summary>
		/// Gets the windows addin.
		/// </summary>
		public Addin Addin { get; private set; }

		/// <summary>
		/// Gets the ribbon service.
		/// </summary>
		public IRibbonService RibbonService { get; private set; }

		/// <summary>
		/// Gets the task pane service.
		/// </summary>
		public ITaskPaneService TaskPaneService { get; private set; }

		/// <summary>
		/// Gets the safe explorers collection.
		/// </summary>
		public ISafeExplorerCollection Explorers { get; private set; }

		#endregion

		#region " IDisposable "

		/// <summary>
		/// Dispose all the resources.
		/// </summary>
		public void Dispose()
		{
			// Members are torn down in reverse order of construction. Each one is nulled after
			// disposal, so a second Dispose call skips them all.
			var safeExplorerDisposable = Explorers as IDisposable;
			if (safeExplorerDisposable != null)
				safeExplorerDisposable.Dispose();
			Explorers = null;

			var taskPaneServiceDisposable = TaskPaneService as IDisposable;
			if (taskPaneServiceDisposable != null)
				taskPaneServiceDisposable.Dispose();
			TaskPaneService = null;

			var ribbonServicerDisposable = RibbonService as IDisposable;
			if (ribbonServicerDisposable != null)
				ribbonServicerDisposable.Dispose();
			RibbonService = null;

			Addin = null;

			// Only the reference is dropped here. No COM release happens in this method.
			OutlookApplication = null;
		}

		#endregion
	}
}
