namespace WinHost.CSharp
{
	/// <summary>
	///  Base class for the viewmodel for a menu or command.
	/// </summary>
	public abstract class MenuItemViewModelBase : ViewModelBase
	{
		#region Constructors, Disposal

		/// <summary>
		/// The constructor is protected, so only derived viewmodels create instances. This base
		/// class adds no state of its own.
		/// </summary>
		protected MenuItemViewModelBase() {
		}

		#endregion
	}
}
