using System.Windows;
using System.Windows.Controls;

namespace WinHost.CSharp
{
	public partial class MenuInsertTypeDialog : Window
	{
		#region Constructors

		public MenuInsertTypeDialog(bool isToolBar)
		{
			this.InitializeComponent();

			// If we're editing a toolbar we want to hide the Submenu option: you can't
			// have submenus on toolbars in Windows (or on Mac).
			if (isToolBar) {
				// Collapsed rather than Hidden also removes the button's space, so SizeToContent
				// shrinks the dialog. Command is checked in XAML, so it stays the default.
				m_rbSubMenu.Visibility = Visibility.Collapsed;
			}

			// When the user hits OK, mark this as a success:
			m_btnOK.Click += new RoutedEventHandler(OkButtonClick);
		}

		#endregion

		/// <summary>
		///  Called when the user presses the OK button. Mark this as a successful action.
		/// </summary>
		private void OkButtonClick(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes a dialog opened with ShowDialog and makes ShowDialog
			// return true. Cancel has IsCancel, so it returns false.
			this.DialogResult = true;
		}


		#region Accessors

		public bool CommandSelected { 
			get { 
				// IsChecked is bool?, and the indeterminate null state counts as not selected.
				if (m_rbCommand.IsChecked == null) {
					return false;
				}
				return m_rbCommand.IsChecked.Value;
			} 
		}
		public bool SubmenuSelected { 
			get { 
				if (m_rbSubMenu.IsChecked == null) {
					return false;
				}
				return m_rbSubMenu.IsChecked.Value; 
			} 
		}
		public bool SeparatorSelected {
			get {
				if (m_rbSeparator.IsChecked == null) {
					return false;
				}
				return m_rbSeparator.IsChecked.Value; 
			}
		}
		/// <summary>
		/// The XAML has no texts, so the caller must set all of these before showing the dialog.
		/// </summary>
		public string DialogTitle { set { this.Title = value; } }
		public string TypeGroupText { set { this.m_grpType.Header = value; } }
		public string CommandLabel { set { this.m_rbCommand.Content = value; } }
		public string SubmenuLabel { set { this.m_rbSubMenu.Content = value; } }
		public string SeparatorLabel { set { this.m_rbSeparator.Content = value; } }
		public string OKButtonText { set { this.m_btnOK.Content = value; } }
		public string CancelButtonText { set { this.m_btnCancel.Content = value; } }

		#endregion
	}
}
