/*
 * Shows windows in a tree, each item bound to its window's title with an optional icon, child
 * windows nested under their parent's item. itemDictionary maps each listed window to its item,
 * and Closed and IsVisibleChanged handlers keep the tree current by removing closed windows and
 * collapsing hidden ones. Selecting an item places that window just behind the host window in
 * z-order; double-click or Space shows, restores and activates it, and Close activates the
 * selection before clearing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;

namespace WinHost.CSharp {
	public partial class WindowList : UserControl {
		private Window nextToActivate;
		/// <summary>
		/// One item per window; handlers are attached when an entry is added and detached by Clear.
		/// </summary>
		private readonly Dictionary<Window, TreeViewItem> itemDictionary = new Dictionary<Window, TreeViewItem>();

		public WindowList() {
			InitializeComponent();

			// focus the window list when we are loaded
			this.windowList.Focus();
			// Keyboard focus too, so the KeyUp handler receives Space without a click first.
			Keyboard.Focus( this.windowList );
		}

		public void Close() {

			Window activate = this.SelectedWindow();

			if ( activate != null )
				activate.Activate();

			this.Clear();
		}

		public void Clear() {

			// Handlers come off before the dictionary is emptied, so listed windows stop calling
			// back into this control.
			foreach ( Window window in itemDictionary.Keys )
				this.RemoveHandlers( window );

			this.itemDictionary.Clear();
			this.windowList.Items.Clear();
		}

		protected void AddItem( ItemsControl parent, Image image, Window window ) {

			if ( window == null || parent == null )
				return;

			// Expanded so that child windows added under this item show at once.
			TreeViewItem item = new TreeViewItem { IsExpanded = true };

			StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
			if ( image != null )
				panel.Children.Add( image );

			UnderlineTextBlock text = new UnderlineTextBlock();

			// create a binding to the window's title property
			Binding binding = new Binding( "Title" ) { Source = window };
			text.SetBinding( TextBlock.TextProperty, binding );

			panel.Children.Add( text );

			item.Header = panel;
			item.Tag = window;

			// Indexer assignment: adding a window again re-points its entry to the new item.
			this.itemDictionary[window] = item;
			parent.Items.Add( item );

			this.AddHandlers( window );
		}

		private void Window_IsVisibleChanged( object sender, DependencyPropertyChangedEventArgs e ) {

			Window window = sender as Window;

			if ( this.nextToActivate == window )
				this.nextToActivate = null;

			if ( window != null && this.itemDictionary.ContainsKey( window ) )
				this.itemDictionary[window].Visibility = window.IsVisible ? Visibility.Visible : Visibility.Collapsed;
		}

		public void AddWindow( Image image, Window window ) {
			this.AddItem( this.windowList, image, window );
		}

		public void AddChildWindow( Window parentWindow, Image image, Window window ) {

			if ( parentWindow == null || window == null )
				return;

			// A child whose parent is not listed is ignored.
			if ( !this.itemDictionary.ContainsKey( parentWindow ) )
				return;

			this.AddItem( this.itemDictionary[parentWindow], image, window );
		}

		private void Window_Closed( object sender, EventArgs e ) {

			Window window = sender as Window;

			if ( this.nextToActivate == window )
				this.nextToActivate = null;

			if ( window != null && this.itemDictionary.ContainsKey( window ) ) {

				TreeViewItem item = this.itemDictionary[window];
				// The item is removed from whichever tree item or list holds it; if its parent is
				// not an ItemsControl the entry is kept.
				ItemsControl parent = item.Parent as ItemsControl;

				if ( parent != null ) {
					parent.Items.Remove( item );
					this.itemDictionary.Remove( window );
				}
			}
		}

		private Window SelectedWindow() {
			if ( this.windowList.SelectedItem != null ) {

				TreeViewItem selected = this.windowList.SelectedItem as TreeViewItem;

				if ( selected != null )
					return selected.Tag as Window;
			}
			return null;
		}

		private void ActivateSelected() {

			Window activate = this.SelectedWindow();

			if ( activate != null ) {
				// A hidden window is shown and a minimized one restored before activation.
				activate.Visibility = Visibility.Visible;
				if ( activate.WindowState == WindowState.Minimized )
					activate.WindowState = WindowState.Normal;
				activate.Activate();
			}
		}

		private void WindowList_MouseDoubleClick( object sender, MouseButtonEventArgs e ) {
			this.ActivateSelected();
		}

		private void WindowList_KeyUp( object sender, KeyEventArgs e ) {
			if ( e.Key == Key.Space )
				this.ActivateSelected();
		}

		private void AddHandlers( Window window ) {
			window.Closed += this.Window_Closed;
			window.IsVisibleChanged += this.Window_IsVisibleChanged;
		}

		private void RemoveHandlers( Window window ) {
			window.Closed -= this.Window_Closed;
			window.IsVisibleChanged -= this.Window_IsVisibleChanged;
		}

		private void WindowList_SelectedItemChanged( object sender, RoutedPropertyChangedEventArgs<object> e ) {
			this.BringSelectedForward();
		}

		protected void BringSelectedForward() {
			Window selected = this.SelectedWindow();

			if ( selected != null ) {

				var source = PresentationSource.FromVisual( this ) as HwndSource;
				var sourceNext = PresentationSource.FromVisual( selected ) as HwndSource;

				if ( sourceNext != null && source != null ) {
					// SetWindowPos with this control's window as the insert-after handle puts the
					// selected window directly below it in z-order, without activating, moving or
					// resizing it.
					NativeMethods.SetWindowPos( sourceNext.Handle, source.Handle, 0, 0, 0, 0, NativeMethods.SWP_NOACTIVATE | NativeMethods.SWP_NOSIZE | NativeMethods.SWP_NOMOVE );

					// Cleared when that window closes or changes visibility.
					this.nextToActivate = selected;
				}
			}
		}

		/// <summary>
		/// Underlines the title while the mouse is over it.
		/// </summary>
		private class UnderlineTextBlock : TextBlock {

			public UnderlineTextBlock() {
			}

			protected override void OnMouseEnter( MouseEventArgs e ) {
				base.OnMouseEnter( e );
				this.TextDecorations = System.Windows.TextDecorations.Underline;
			}

			protected override void OnMouseLeave( MouseEventArgs e ) {
				base.OnMouseLeave( e );
				this.TextDecorations = null;
			}
		}
	}
}
