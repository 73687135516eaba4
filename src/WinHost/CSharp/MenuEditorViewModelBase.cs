using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Docking;

using Forms = System.Windows.Forms;
using Registry = Microsoft.Win32.Registry;
using RegistryKey = Microsoft.Win32.RegistryKey;

namespace WinHost.CSharp
{
	/// <summary>
	///  Base class for the viewmodel of the menu editor window.
	/// </summary>
	public abstract class MenuEditorViewModelBase : ViewModelBase
	{
		// Your viewModel references values from properties in the model.  If some of
		// those property values change, you need to let ViewModelBase know which C#
		// properties to invalidate.  Here are names for the changed model properties
		// that the viewmodel uses:
		public const string PROP_TOPLEVELITEMS = "TopLevelItems";
		/// <summary>
		/// Each value must match, character for character, the C# property it invalidates. A
		/// mismatch still compiles but leaves that binding stale.
		/// </summary>
		public const string PROP_SELECTEDITEMS = "SelectedItems";
		public const string PROP_CONTEXT = "Context";
		public const string PROP_CURRENTCUSTDESCRIPTION = "CurrentCustDescription";
		public const string PROP_CUSTDESCTIP = "CustDescTip";
		public const string PROP_ISDIRTY = "IsDirty";
		public const string PROP_CLOSECANCELBUTTONTEXT = "CloseCancelButtonText";

		// The registry key keeps its version 10 location so that the saved
		// location and size of the Menu Editor window are still found.
		public const string ELRORIA10_MENUEDITORKEY = @"Software\GARRETRA Institute Inc.\ELRORIA\10.0\MenuEditor";

		#region Constructor, Disposal

		/// <summary>
		/// Settings are read here, so the saved size and position are in place before any binding
		/// reads WindowStartupLocation, DialogSize or DialogPosition.
		/// </summary>
		protected MenuEditorViewModelBase() {
			LoadDialogSettings();
		}

		#endregion

		#region Delegate event handlers

		/// <summary>
		///  Called (through the .NET DLL delegate) when the menu editor's selection
		///  in the tree of menus and commands changes.
		/// </summary>
		public abstract void OnTreeSelectedItemsChanged(ObservableCollection<object> selectedItems);

		/// <summary>
		///  Called (through the .NET DLL delegate) when the user right-clicks the mouse on
		///  the tree of menus and commands. 
		///  
		///  This is also called when the user presses the context-menu key (or Shift F10)
		///  to bring up the context menu. In this case we go look for "where the mouse is"
		///  and use that -- which does not have to be near the selection -- for the
		///  context menu to take effect on.  This isn't a perfect solution, but it works in
		///  enough cases.
		/// </summary>
		public abstract void OnTreeContextMenuOpening(object sender, ContextMenuEventArgs e);

		/// <summary>
		/// Called when the system's high contrast mode setting changes. 
		/// </summary>
		public abstract void OnHighContrastChanged();

		#endregion

		#region View-related properties

		// These have to be defined in terms of the model, but are not stored in the model:

		private Size m_DialogSize = new Size(0.0, 0.0);
		/// <summary>
		/// int.MinValue marks "no saved position" and a zero size marks "no saved size".
		/// LoadDialogSettings and SaveDialogSettings both test for these exact values.
		/// </summary>
		private Point m_DialogPosition = new Point(int.MinValue, int.MinValue);

		/// <summary>
		/// If no saved position of this window is known, the window opens in the
		/// center of the screen; otherwise it opens at the saved position.
		/// </summary>
		public WindowStartupLocation WindowStartupLocation {
			get {
				if (Disposed) {
					throw new ObjectDisposedException(GetType().Name);
				}
				// If either coordinate is still unset, the window opens centred. For example, a
				// saved Left of 100 with no saved Top gives CenterScreen.
				if (((int)m_DialogPosition.X == int.MinValue) || ((int)m_DialogPosition.Y == int.MinValue)) {
					return WindowStartupLocation.CenterScreen;
				} else {
					return WindowStartupLocation.Manual;
				}
			}
		}

		/// <summary>
		/// DlgSize and DlgPos are read back here so we can reopen the dialog box places
		/// it was last closed.
		/// </summary>
		public Size DialogSize {
			get {
				if (Disposed) {
					throw new ObjectDisposedException(GetType().Name);
				}

				return m_DialogSize;
			}

			set {
				if (Disposed) {
					throw new ObjectDisposedException(GetType().Name);
				}

				m_DialogSize = value;
			}
		}

		public Point DialogPosition {
			get {
				if (Disposed) {
					throw new ObjectDisposedException(GetType().Name);
				}
				return m_DialogPosition;
			}

			set {
				if (Disposed) {
					throw new ObjectDisposedException(GetType().Name);
				}
				m_DialogPosition = value;
			}
		}

		/// <summary>
		/// Loads dialog window settings.  If the settings can't be found, they are not loaded.  The default values of the
		/// dialog sizes and locations will be used.
		/// </summary>
		protected void LoadDialogSettings()
		{
			if (Disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}

			// If the key is missing, nothing changes and the fields keep their unset values.
			using (RegistryKey regkey = Registry.CurrentUser.OpenSubKey(ELRORIA10_MENUEDITORKEY, false))
			{
				if (regkey != null)
				{
					// Each value must be stored as a DWORD, because unboxing any other type to int
					// throws. A missing value yields the default given here, which is the unset
					// value.
					this.m_DialogPosition.X = (int)regkey.GetValue("Left", int.MinValue);
					this.m_DialogPosition.Y = (int)regkey.GetValue("Top", int.MinValue);
					this.m_DialogSize.Width = (int)regkey.GetValue("Width",0);
					this.m_DialogSize.Height = (int)regkey.GetValue("Height",0);
				}
			}
		}

		/// <summary>
		/// Saves dialog window settings.
		/// </summary>
		protected void SaveDialogSettings()
		{
			if (Disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}

			// CreateSubKey creates the key when it is absent, so the first save after a fresh
			// install also succeeds.
			using (RegistryKey regkey = Registry.CurrentUser.CreateSubKey(ELRORIA10_MENUEDITORKEY))
			{
				if (regkey != null)
				{
					// Unset coordinates and non-positive sizes are never written, so the unset
					// value is never stored. Values are truncated, so a width of 812.6 is saved as
					// 812.
					if((int)this.m_DialogPosition.X != int.MinValue)
						regkey.SetValue("Left", (int)this.m_DialogPosition.X);
					if((int)this.m_DialogPosition.Y != int.MinValue)
						regkey.SetValue("Top", (int)this.m_DialogPosition.Y);
					if(this.m_DialogSize.Width > 0.0)
						regkey.SetValue("Width", (int)this.m_DialogSize.Width);
					if(this.m_DialogSize.Height > 0.0)
						regkey.SetValue("Height", (int)this.m_DialogSize.Height);
				}
			}
		}

		/// <summary>
		/// Should be called when the user closes the dialog. Saves the dialog's position and size.
		/// </summary>
		public void OnDialogClosed()
		{
			// This must run before disposal, because SaveDialogSettings throws once Disposed is
			// set.
			SaveDialogSettings();
		}

		#endregion

		/// <summary>
		///  The item source of the panel displaying the item set's properties.
		/// </summary>
		public abstract MenuItemSetViewModelBase ItemSetViewModel { get; }
	}
}
