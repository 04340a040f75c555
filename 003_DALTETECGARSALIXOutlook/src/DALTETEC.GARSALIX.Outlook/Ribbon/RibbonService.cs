/*
 * Supplies custom ribbon markup for the Outlook Explorer window and answers the ribbon's callbacks
 * for its buttons. GetRibbonXml loads the markup once from an embedded resource chosen by
 * Outlook's major version, and records each element id that contains the control prefix. Those ids
 * drive every Invalidate call, and Invalidate reaches Office only after OnLoad has stored the
 * IRibbonUI. Run is called from the constructor, or whenever the add-in reaches the Loaded state.
 * It marks the service started, subscribes to locale changes once, reloads the localized labels
 * and invalidates all controls. Callbacks key off substrings of the control id, and while the
 * service is not started they return null, false or do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DALTETEC.GARSALIX.Outlook.Core;
using System.IO;
using Microsoft.Office.Core;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.Localization;
using DALTETEC.GARSALIX.Outlook.Settings;
using DALTETEC.GARSALIX.Outlook.Support;
using System.Runtime.InteropServices;
using System.Xml;
using DALTETEC.GARSALIX.Infrastructure.Office;
namespace DALTETEC.GARSALIX.Outlook.Ribbon
{
	public sealed class RibbonService : DALTETEC.GARSALIX.Infrastructure.Office.IRibbonService, IDisposable
	{
		/// <summary>
		/// Compared case-insensitively in GetRibbonXml; any other ribbon id gets null and no custom
		/// markup.
		/// </summary>
		internal const string ExplorerRibbonId = "Microsoft.Outlook.Explorer";
		/// <summary>
		/// Matching is by substring, not prefix: BuildRibbonControlIds keeps any id that contains
		/// this text anywhere, and the callbacks test the id parts below the same way.
		/// </summary>
		private const string ControlIdPrefix = "GARSALIX";
		private const string ButtonIdSuffix = "Button";
		private const string ToggleButtonIdSuffix = "ToggleButton";
		private const string GroupIdSuffix = "Group";
		private const string NavigationPaneIdPart = "NavigationPane";
		private const string OptionsIdPart = "Options";
		private const string ContactSupportIdPart = "ContactSupport";
		private string ribbonXml;
		private List<string> ribbonControlIds;
		private bool monitoringAddinStateChanges;
		private bool monitoringLocaleChanges;
		/// <summary>
		/// English defaults, used until Run first replaces them with localized resources.
		/// </summary>
		private string navigationPaneToggleButtonLabel = "Navigation Pane";
		private string navigationPaneToggleButtonSupertip = "Show or hide Navigation Pane.";
		private string optionsButtonLabel = "Options";
		private string optionsButtonSupertip = "Show options window.";
		private string contactSupportButtonLabel = "Contact Support";
		private string contactSupportButtonSupertip = "Contact support...";
		public RibbonService(DALTETEC.GARSALIX.Outlook.Core.ISafeApplication application)
		{
			this.Application = application;
			// Starts at once when the add-in is already loaded; otherwise the state-change handler
			// calls Run later.
			if (this.Application.Addin.CurrentState == AddinState.Loaded)
			{
				Run();
			}
			this.Application.Addin.CurrentStateChanged += Addin_CurrentStateChanged;
			monitoringAddinStateChanges = true;
		}
		public ISafeApplication Application
		{
			get;
			private set;
		}
		public IRibbonUI Ribbon
		{
			get;
			private set;
		}
		public bool IsStarted
		{
			get;
			private set;
		}
		public void InvalidateGroups()
		{
			// Null until GetRibbonXml has parsed non-empty markup, so each invalidate method does
			// nothing before then.
			if (ribbonControlIds != null)
			{
				foreach (string controlId in ribbonControlIds)
				{
					// Only ids ending in the group suffix match. For example,
					// "GARSALIXNavigationPaneGroup" matches, while
					// "GARSALIXNavigationPaneToggleButton" does not.
					if (controlId.EndsWith(GroupIdSuffix))
					{
						Invalidate(controlId);
					}
				}
			}
		}
		public void InvalidateNavigationToggleButtons()
		{
			if (ribbonControlIds != null)
			{
				foreach (string controlId in ribbonControlIds)
				{
					if (controlId.Contains(NavigationPaneIdPart))
					{
						Invalidate(controlId);
					}
				}
			}
		}
		public void InvalidateOptionsButtons()
		{
			if (ribbonControlIds != null)
			{
				foreach (string controlId in ribbonControlIds)
				{
					if (controlId.Contains(OptionsIdPart))
					{
						Invalidate(controlId);
					}
				}
			}
		}
		public void InvalidateContactSupportButtons()
		{
			if (ribbonControlIds != null)
			{
				foreach (string controlId in ribbonControlIds)
				{
					if (controlId.Contains(ContactSupportIdPart))
					{
						Invalidate(controlId);
					}
				}
			}
		}
		public void Run()
		{
			this.IsStarted = true;
			// Run can be called again on each state change, and this flag keeps the locale handler
			// from being attached twice.
			if (!monitoringLocaleChanges)
			{
				this.Application.Addin.LocalizationService.OnLocaleChanged += LocalizationService_OnLocaleChanged;
				monitoringLocaleChanges = true;
			}
			InvalidateLocalizedContent();
			Invalidate();
		}
		public void Shutdown()
		{
			// Only clears the flag. GetEnabled and GetVisible read IsStarted, so controls show as
			// disabled and hidden only once something invalidates them.
			this.IsStarted = false;
		}
		public string GetRibbonXml(string ribbonId)
		{
			if (ribbonId.Equals(ExplorerRibbonId, StringComparison.OrdinalIgnoreCase))
			{
				// An empty result from LoadRibbonXml is not treated as cached, so the next request
				// tries to load again.
				if (String.IsNullOrWhiteSpace(ribbonXml))
				{
					ribbonXml = LoadRibbonXml(this.Application.OutlookVersion.Major);
					UpdateRibbonXml(ribbonXml);
				}
				return ribbonXml;
			}
			return null;
		}
		public void OnLoad(IRibbonUI ribbon)
		{
			// Until this is set, Invalidate calls are ignored.
			this.Ribbon = ribbon;
		}
		public void Invalidate()
		{
			if (this.Ribbon != null)
			{
				if (ribbonControlIds != null)
				{
					foreach (string controlId in ribbonControlIds)
					{
						this.Ribbon.InvalidateControl(controlId);
					}
				}
			}
		}
		public void Invalidate(string controlId)
		{
			if (this.Ribbon != null)
			{
				Ribbon.InvalidateControl(controlId);
			}
		}
		public bool GetEnabled(IRibbonControl control)
		{
			return IsStarted;
		}
		public stdole.IPictureDisp GetImage(IRibbonControl control)
		{
			return null;
		}
		public string GetLabel(IRibbonControl control)
		{
			try
			{
				if (IsStarted && control != null)
				{
					// The checks run in this order, so an id containing both the navigation pane
					// part and the options part gets the navigation pane text; GetSupertip uses
					// the same order.
					if (control.Id.Contains(NavigationPaneIdPart))
					{
						return navigationPaneToggleButtonLabel;
					}
					if (control.Id.Contains(OptionsIdPart))
					{
						return optionsButtonLabel;
					}
					if (control.Id.Contains(ContactSupportIdPart))
					{
						return contactSupportButtonLabel;
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Current.Log(ex);
			}
			return null;
		}
		public string GetSupertip(IRibbonControl control)
		{
			try
			{
				if (IsStarted && control != null)
				{
					if (control.Id.Contains(NavigationPaneIdPart))
					{
						return navigationPaneToggleButtonSupertip;
					}
					if (control.Id.Contains(OptionsIdPart))
					{
						return optionsButtonSupertip;
					}
					if (control.Id.Contains(ContactSupportIdPart))
					{
						return contactSupportButtonSupertip;
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Current.Log(ex);
			}
			return null;
		}
		public bool GetVisible(IRibbonControl control)
		{
			return IsStarted;
		}
		public bool GetPressed(IRibbonControl control)
		{
			bool result = false;
			try
			{
				if (IsStarted && control != null)
				{
					if (control.Id.Contains(NavigationPaneIdPart))
					{
						// The context identifies the Explorer window that holds the button. The
						// button shows pressed only when that window is a SafeExplorer whose task
						// pane is visible.
						object context = control.Context;
						SafeExplorer safeExplorer = this.Application.Explorers.GetExplorerFromContext(context) as SafeExplorer;
						if (safeExplorer != null && safeExplorer.IsTaskPaneVisible)
						{
							result = true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Current.Log(ex);
			}
			return result;
		}
		public void OnAction(IRibbonControl control)
		{
			try
			{
				if (IsStarted && control != null)
				{
					if (control.Id.Contains(OptionsIdPart))
					{
						// Services are resolved from ServiceLocator at click time. Options is
						// tested before contact support.
						ServiceLocator.Current.GetInstance<DALTETEC.GARSALIX.Outlook.Settings.ISettingsService>().ShowSettingsWindow();
					}
					else if (control.Id.Contains(ContactSupportIdPart))
					{
						ServiceLocator.Current.GetInstance<DALTETEC.GARSALIX.Outlook.Support.ISupportService>().ShowContactSupportForm();
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Current.Log(ex);
			}
		}
		public void OnToggleButtonAction(IRibbonControl control, bool pressed)
		{
			try
			{
				if (IsStarted && control != null)
				{
					if (control.Id.Contains(NavigationPaneIdPart))
					{
						object context = control.Context;
						SafeExplorer safeExplorer = this.Application.Explorers.GetExplorerFromContext(context) as SafeExplorer;
						if (safeExplorer != null)
						{
							// pressed carries the button's new state: true shows the task pane of
							// the Explorer from the control context, false hides it.
							if (pressed)
							{
								safeExplorer.ShowTaskPane();
							}
							else
							{
								safeExplorer.HideTaskPane();
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Current.Log(ex);
			}
		}
		public void Dispose()
		{
			if (monitoringAddinStateChanges)
			{
				// Unsubscribing goes through Application, so these steps must come before
				// Application is cleared below.
				this.Application.Addin.CurrentStateChanged -= Addin_CurrentStateChanged;
			}
			if (monitoringLocaleChanges)
			{
				this.Application.Addin.LocalizationService.OnLocaleChanged -= LocalizationService_OnLocaleChanged;
			}
			if (this.Application != null)
			{
				this.Application = null;
			}
			if (this.Ribbon != null)
			{
				// Releases this side's reference to the COM ribbon; clearing Ribbon afterwards
				// turns later Invalidate calls into no-ops.
				if (Marshal.IsComObject(this.Ribbon))
				{
					Marshal.ReleaseComObject(this.Ribbon);
				}
				this.Ribbon = null;
			}
		}
		internal static string LoadRibbonXml(int majorVersion)
		{
			string ribbonXml = string.Empty;
			try
			{
				string resourceUri = string.Empty;
				// Major versions 14, 15 and 16 each map to their own embedded ribbon file. Any
				// other version leaves the URI empty, and the method returns an empty string.
				switch (majorVersion)
				{
					case 14:
						resourceUri = "pack://application:,,,/DALTETEC.GARSALIX.Outlook;component/Assets/Resources/Outlook2010_Ribbon.xml";
						break;
					case 15:
						resourceUri = "pack://application:,,,/DALTETEC.GARSALIX.Outlook;component/Assets/Resources/Outlook2013_Ribbon.xml";
						break;
					case 16:
						resourceUri = "pack://application:,,,/DALTETEC.GARSALIX.Outlook;component/Assets/Resources/Outlook2016_Ribbon.xml";
						break;
				}
				if (!String.IsNullOrWhiteSpace(resourceUri))
				{
					System.Windows.Resources.StreamResourceInfo sri = System.Windows.Application.GetResourceStream(new Uri(resourceUri, UriKind.Absolute));
					using (Stream stream = sri.Stream)
					{
						byte[] ribbonBytes = new byte[stream.Length];
						stream.Read(ribbonBytes, 0, ribbonBytes.Length);
						ribbonXml = Encoding.UTF8.GetString(ribbonBytes);
						// Encoding.UTF8.GetString keeps a leading byte order mark as a U+FEFF
						// character, so it is removed here to make the markup start with the XML
						// itself.
						string utf8Bom = Encoding.UTF8.GetString(Encoding.UTF8.GetPreamble());
						if (ribbonXml.StartsWith(utf8Bom))
						{
							ribbonXml = ribbonXml.Remove(0, utf8Bom.Length);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// The error is logged, and whatever text was decoded before the failure is
				// returned, usually an empty string.
				Logger.Current.Log(ex);
			}
			return ribbonXml;
		}
		public void UpdateRibbonXml(string ribbonXml)
		{
			this.ribbonXml = ribbonXml;
			// Empty markup leaves ribbonControlIds unchanged, which is null on first use.
			if (!String.IsNullOrWhiteSpace(ribbonXml))
			{
				ribbonControlIds = BuildRibbonControlIds(ribbonXml);
			}
		}
		private List<string> BuildRibbonControlIds(string ribbonXml)
		{
			List<string> controlIds = new List<string>();
			try
			{
				if (!String.IsNullOrWhiteSpace(ribbonXml))
				{
					using (StringReader stringReader = new StringReader(ribbonXml))
					{
						using (XmlReader xmlReader = XmlReader.Create(stringReader))
						{
							while (xmlReader.Read())
							{
								// Elements at any depth are checked, but only their id attribute
								// is read.
								if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.HasAttributes)
								{
									string idAttributeValue = xmlReader.GetAttribute("id");
									if (idAttributeValue != null && idAttributeValue.Contains(RibbonService.ControlIdPrefix))
									{
										controlIds.Add(idAttributeValue);
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// A parse error is logged, and the ids collected before it are still returned.
				Logger.Current.Log(ex);
			}
			return controlIds;
		}
		private void InvalidateLocalizedContent()
		{
			try
			{
				// FindResource throws when a key is missing; the catch then leaves that string and
				// the ones after it at their previous values. The as cast yields null for a
				// resource that is not a string.
				navigationPaneToggleButtonLabel = System.Windows.Application.Current.FindResource("outlook_ribbon_navigation_pane_toggle_button_label") as string;
				navigationPaneToggleButtonSupertip = System.Windows.Application.Current.FindResource("outlook_ribbon_navigation_pane_toggle_button_supertip") as string;
				optionsButtonLabel = System.Windows.Application.Current.FindResource("outlook_ribbon_options_button_label") as string;
				optionsButtonSupertip = System.Windows.Application.Current.FindResource("outlook_ribbon_options_button_supertip") as string;
				contactSupportButtonLabel = System.Windows.Application.Current.FindResource("outlook_ribbon_contact_support_button_label") as string;
				contactSupportButtonSupertip = System.Windows.Application.Current.FindResource("outlook_ribbon_contact_support_button_supertip") as string;
			}
			catch (Exception ex)
			{
				Logger.Current.Log(ex);
			}
		}
		private void Addin_CurrentStateChanged(object sender, EventArgs e)
		{
			try
			{
				// Other states are ignored, and each change to Loaded calls Run again.
				if (this.Application.Addin.CurrentState == AddinState.Loaded)
				{
					Run();
				}
			}
			catch (Exception ex)
			{
				Logger.Current.Log(ex);
			}
		}
		private void LocalizationService_OnLocaleChanged(object sender, EventArgs e)
		{
			// Labels are reloaded before invalidating so the ribbon callbacks read the new
			// strings.
			InvalidateLocalizedContent();
			Invalidate();
		}
	}
}
