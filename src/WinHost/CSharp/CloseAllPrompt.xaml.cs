/*
 * A modal WPF dialog that asks how to handle unsaved work when closing everything, using a title,
 * a message and four button captions supplied by the caller. The constructor fills in these texts
 * and routes all four buttons to one click handler. That handler records a CloseAllSaveResult and
 * closes the dialog by setting DialogResult to true. Once the native window exists,
 * OnSourceInitialized reshapes its frame and system menu through Win32 calls. Callers read
 * CloseAllResult after the dialog returns, because the cancel button also sets DialogResult to
 * true.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace WinHost.CSharp
{
	/// <summary>
	/// Interaction logic for CloseAllPrompt.xaml.
	/// </summary>
	public partial class CloseAllPrompt : Window
	{
		#region Public Methods and properties

		public CloseAllPrompt(string titleText, string messageText, string saveAllText, string saveNoneText,
			string saveIndividualText, string cancelText)
		{
			InitializeComponent();

			Title = titleText;
			CloseAllTextBox.Text = messageText;
			SaveAllButton.Content = saveAllText;
			SaveNoneButton.Content = saveNoneText;
			SaveIndivButton.Content = saveIndividualText;
			CloseAllCancelButton.Content = cancelText;

			// Pressing Enter activates Save All.
			SaveAllButton.IsDefault = true;

			// handle button click events
			SaveAllButton.Click += Button_Click;
			SaveNoneButton.Click += Button_Click;
			SaveIndivButton.Click += Button_Click;
			CloseAllCancelButton.Click += Button_Click;

			m_Image.Source = ImageLoader.LoadByName("WinQuestion", ImageSize.Large);

			Utilities.CheckSnapToDefaultButton(this, SaveAllButton);
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			// The native window handle only exists from this point on, so the style and menu
			// changes cannot be made in the constructor.
			base.OnSourceInitialized(e);

			// give the window a dialog frame without an icon and disable sizing through the system menu
			IntPtr hWnd = new WindowInteropHelper(this).Handle;

			const int wsExDlgModalFrame = 0x00000001;
			const int wsExWindowEdge = 0x00000100;

			// Read, modify and write keeps the other extended styles: the modal dialog frame is
			// added and the raised window edge is cleared.
			Int32 extendedStyle = NativeMethods.GetWindowLong(hWnd, NativeMethods.GWL_EXSTYLE);
			extendedStyle |= wsExDlgModalFrame;
			extendedStyle &= ~wsExWindowEdge;

			NativeMethods.SetWindowLongPtr(new HandleRef(this, hWnd), NativeMethods.GWL_EXSTYLE, (IntPtr) extendedStyle);

			// Remove the window's small and large icons

			const uint wmSetIcon = 0x0080;
			// Clearing the small (0) and large (1) icons removes the caption icon, and
			// SWP_FRAMECHANGED makes the changed frame take effect without moving, resizing or
			// reordering the window.
			NativeMethods.SendMessage(hWnd, wmSetIcon, IntPtr.Zero, IntPtr.Zero);
			NativeMethods.SendMessage(hWnd, wmSetIcon, (IntPtr) 1, IntPtr.Zero);
			NativeMethods.SetWindowPos(hWnd, IntPtr.Zero, 0, 0, 0, 0, NativeMethods.SWP_FRAMECHANGED |
																			  NativeMethods.SWP_NOMOVE | NativeMethods.SWP_NOSIZE | NativeMethods.SWP_NOZORDER);

			const uint mfByCommand = 0x00000000;
			const uint mfDisabled = 0x00000002;
			const uint scMaximize = 0xF030;
			const uint scMinimize = 0xF020;
			const uint scSize = 0xF000;
			const uint scRestore = 0xF120;
			// Passing false returns the window's own system menu for editing rather than resetting
			// it.
			IntPtr sysMenuHandle = NativeMethods.GetSystemMenu(hWnd, false);

			// Items are addressed by command ID, greying out maximize, minimize, size and restore
			// so the dialog cannot be resized from the system menu.
			NativeMethods.EnableMenuItem(sysMenuHandle, scMaximize, mfDisabled | mfByCommand);
			NativeMethods.EnableMenuItem(sysMenuHandle, scMinimize, mfDisabled | mfByCommand);
			NativeMethods.EnableMenuItem(sysMenuHandle, scSize, mfDisabled | mfByCommand);
			NativeMethods.EnableMenuItem(sysMenuHandle, scRestore, mfDisabled | mfByCommand);

			NativeMethods.DrawMenuBar(hWnd);
		}

		/// <summary>
		/// The sender is compared by reference, and any sender other than the first three buttons
		/// maps to CloseCancel.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			if (sender == SaveAllButton)
			{
				m_SaveResult = CloseAllSaveResult.CloseSaveAll;
			}
			else if (sender == SaveNoneButton)
			{
				m_SaveResult = CloseAllSaveResult.CloseSaveNone;
			}
			else if (sender == SaveIndivButton)
			{
				m_SaveResult = CloseAllSaveResult.CloseSavePrompt;
			}
			else
			{
				m_SaveResult = CloseAllSaveResult.CloseCancel;
			}

			DialogResult = true;
		}

		/// <summary>
		/// This holds the enum's default value if the dialog closed without a button click.
		/// </summary>
		public CloseAllSaveResult CloseAllResult => m_SaveResult;

		#endregion Public Methods and properties

		#region Private Variables

		private CloseAllSaveResult m_SaveResult;

		#endregion Private Variables
	}
}
