using System;
using System.Runtime.InteropServices;
using DALTETEC.GARSALIX.Infrastructure.Native;

namespace DALTETEC.GARSALIX.Outlook.Core
{
	/// <summary>
	/// Provide a way to register for specific window messages.
	/// </summary>
	internal sealed class NativeExplorer : IDisposable
	{
		#region " Constructors "

		/// <summary>
		/// Constructor.
		/// </summary>
		public NativeExplorer(IntPtr hwnd)
		{
			// The window handle also serves as the subclass id. RemoveWindowSubclass only matches
			// when it gets the same id and callback, so both are kept in readonly fields.
			m_uIdSubclass = hwnd;
			m_WndHandle = hwnd;
			// The delegate is held in a field so it lives as long as native code holds its
			// pointer. The same instance is passed to both SetWindowSubclass and
			// RemoveWindowSubclass, so the removal matches the callback that was installed.
			m_WinProcInner = SubClassProc;
			AssignHandle();
		}

		/// <summary>
		/// Destructor.
		/// </summary>
		~NativeExplorer()
		{
			// This only unhooks if the subclass is still assigned. Dispose suppresses this
			// finalizer.
			ReleaseHandle();
		}

		#endregion

		#region " Properties "

		/// <summary>
		/// Gets the handle of the underlying window.
		/// </summary>
		public IntPtr Handle
		{
			get
			{
				return m_WndHandle;
			}
		}

		/// <summary>
		/// Gets or sets the delegate to invoke when the WM_CLOSE message is sent.
		/// </summary>
		public Action OnClosedAction { get; set; }

		/// <summary>
		/// Gets or sets the delegate to invoke when the WM_ACTIVATE message is posted with an active state.
		/// </summary>
		public Action OnActivatedAction { get; set; }

		/// <summary>
		/// Gets or sets the delegate to invoke when the WM_ACTIVATE message is posted with the <see cref="WindowActivateState.WA_INACTIVE" /> state.
		/// </summary>
		public Action OnDeactivatedAction { get; set; }

		/// <summary>
		/// Gets or sets the delegate to invoke when the WM_PARENTNOTIFY message is sent for anything other than a child window creation or destruction.
		/// </summary>
		public Action OnMouseClickAction { get; set; }

		#endregion

		#region " Methods "

		/// <summary>
		/// Removes the subclass proc and suppresses finalization.
		/// </summary>
		public void Dispose()
		{
			ReleaseHandle();
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Assigns the subclass proc to the window.
		/// </summary>
		public void AssignHandle()
		{
			// Calling this again with the same callback and id updates the existing subclass
			// instead of adding a second one.
			NativeMethods.SetWindowSubclass(m_WndHandle, m_WinProcInner, m_uIdSubclass, IntPtr.Zero);
			assigned = true;
		}

		/// <summary>
		/// Removes the subclass proc from the window hook chain.
		/// </summary>
		public void ReleaseHandle()
		{
			if (assigned)
			{
				// The flag is cleared before the native call. Dispose, the finalizer and
				// WM_NCDESTROY can all get here, but the window is unhooked at most once.
				assigned = false;
				NativeMethods.RemoveWindowSubclass(m_WndHandle, m_WinProcInner, m_uIdSubclass);
			}
		}

		#endregion

		#region " Private "

		/// <summary>
		/// The SubClassProc a implementation of the Win32SubClassProc delegate,
		/// the method will be executed for every message from the explorer window.
		/// </summary>
		/// <param name="hwnd">The handle to the subclassed window.</param>
		/// <param name="msg">The message id.</param>
		/// <param name="wParam">WPARAM message parameter.</param>
		/// <param name="lParam">LPARAM message parameter.</param>
		/// <param name="uIdSubclass">The identifier associated with the window procedure.</param>
		/// <param name="dwRefData">Reference data the wndproc receives when it handles the intercepted message..</param>
		private int SubClassProc(IntPtr hwnd, Int32 msg, IntPtr wParam, IntPtr lParam, IntPtr uIdSubclass, IntPtr dwRefData)
		{
			// Security exceptions need to be caught
			// Errors cannot escape the callback
			try
			{
				// Any exception from a handler is swallowed so it never crosses into native code.
				// The message is always forwarded below.
				switch (msg)
				{
					// Window activated
					case (Int32)WindowsMessage.WM_ACTIVATE:
						// Only the low word holds the activation state. Both WA_ACTIVE and
						// WA_CLICKACTIVE count as activation.
						var activateState = (WindowActivateState)wParam.LoWord();
						if (activateState == WindowActivateState.WA_INACTIVE)
						{
							if (OnDeactivatedAction != null)
							{
								OnDeactivatedAction();
							}
						}
						else
						{
							if (OnActivatedAction != null)
							{
								OnActivatedAction();
							}
						}
						break;

					// Window closed
					case (Int32)WindowsMessage.WM_CLOSE:
						if (OnClosedAction != null)
						{
							OnClosedAction();
						}
						break;

					// Window clicked
					case (Int32)WindowsMessage.WM_PARENTNOTIFY:
						// The low word names the child event. WM_CREATE and WM_DESTROY report
						// child windows, and every other value counts as a click.
						var mouseClick = (WindowsMessage)wParam.LoWord();
						if (mouseClick != WindowsMessage.WM_CREATE && mouseClick != WindowsMessage.WM_DESTROY)
						{
							if (OnMouseClickAction != null)
							{
								OnMouseClickAction();
							}
						}
						break;

					// Window destroyed
					case (Int32)WindowsMessage.WM_NCDESTROY:
						// WM_NCDESTROY is the last message a window gets, so the subclass is
						// removed here. The message is still forwarded, and a later Dispose finds
						// nothing to remove.
						ReleaseHandle();
						break;
				}
			}
			catch
			{
			}

			// This function passes the message information to the specified window procedure
			return NativeMethods.DefSubclassProc(hwnd, msg, wParam, lParam);
		}

		/// <summary>
		/// Native methods.
		/// </summary>
		internal class NativeMethods
		{
			#region " Delegates "

			internal delegate int Win32SubClassProc(IntPtr hWnd, Int32 Msg, IntPtr wParam, IntPtr lParam, IntPtr uIdSubclass, IntPtr dwRefData);
			#endregion

			#region " Methods "


			/// <summary>
			/// This function installs or updates a window subclass callback.
			/// This callback is an application-defined function that Windows associates with the specified window.
			/// The callback subclasses the window by intercepting its messages and diverting them to an application - defined subclass callback.
			/// The system passes the intercepted messages to the next subclass in the chain.
			/// </summary>
			/// <param name="hWnd">A handle to the window to be subclassed.</param>
			/// <param name="newProc">A pointer to the subclass callback function.</param>
			/// <param name="uIdSubclass">The subclass ID.</param>
			/// <param name="dwRefData">Reference data associated with newProc.</param>
			/// <returns></returns>
			[DllImport("ComCtl32.dll", CharSet = CharSet.Auto)]
			internal static extern int SetWindowSubclass(IntPtr hWnd, Win32SubClassProc newProc, IntPtr uIdSubclass, IntPtr dwRefData);

			/// <summary>
			/// This function removes a window subclass callback from the window's subclass chain.
			/// </summary>
			/// <param name="hWnd">A handle to the window to be changed.</param>
			/// <param name="newProc">A pointer to the subclass proc.</param>
			/// <param name="uIdSubclass">The identifier associated with newProc.</param>
			/// <returns></returns>
			[DllImport("ComCtl32.dll", CharSet = CharSet.Auto)]
			internal static extern int RemoveWindowSubclass(IntPtr hWnd, Win32SubClassProc newProc, IntPtr uIdSubclass);

			/// <summary>
			/// This function passes message information to the specified subclass procedure.
			/// </summary>
			/// <returns></returns>
			[DllImport("ComCtl32.dll", CharSet = CharSet.Auto)]
			internal static extern int DefSubclassProc(IntPtr hwnd, Int32 msg, IntPtr wParam, IntPtr lParam);

			#endregion
		}

		#endregion

		#region " Fields "

		/// <summary>
		/// Subclass id.
		/// </summary>
		private readonly IntPtr m_uIdSubclass;

		/// <summary>
		/// Handle to the window we're watching.
		/// </summary>
		private readonly IntPtr m_WndHandle;

		/// <summary>
		/// Win32 message delegate.
		/// </summary>
		private readonly NativeMethods.Win32SubClassProc m_WinProcInner;

		/// <summary>
		/// Specifies whether the handle is assigned.
		/// </summary>
		private bool assigned;

		#endregion
	}
}
