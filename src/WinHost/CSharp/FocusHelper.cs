/*
 * Lets a container name a descendant that should take keyboard focus whenever the container itself
 * receives it, through an attached string property. Setting the property hooks the container's
 * focus and key handlers. On focus, the handler is queued on the dispatcher, then searches the
 * visual tree depth-first for the first element with that Name and focuses it. The same hook lets
 * the Left and Right keys collapse and expand a selected TreeViewItem that has children.
 */
namespace WinHost.CSharp
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;

    /// <summary>
    /// Helper class for dealing with element focus.
    /// </summary>
    public static class FocusHelper
    {
        #region Dependency properties

        /// <summary>
        /// Attached dependency property for specifying the child element
        /// which should get the focus on a container.
        /// If this property is set on an element, it will automatically
        /// get the focus whenever it itself gets focus.
        /// </summary>
        public static readonly DependencyProperty FocusedChildNameProperty =
            DependencyProperty.RegisterAttached("FocusedChildName", typeof(string), typeof(FocusHelper),
            new UIPropertyMetadata(OnFocusedChildNameChanged));

        public static string GetFocusedChildName(DependencyObject parent)
        {
            if (parent == null) throw new System.ArgumentNullException("parent");

            return (string)parent.GetValue(FocusedChildNameProperty);
        }
        public static void SetFocusedChildName(DependencyObject parent, string value)
        {
            if (parent == null) throw new System.ArgumentNullException("parent");

            parent.SetValue(FocusedChildNameProperty, value);
        }
        /// <summary>
        /// Handlers are added only when the value goes from empty to non-empty, so switching
        /// between two names does not attach them twice, and the focus handler reads the current
        /// name when it runs. Setting null or empty detaches them.
        /// </summary>
        private static void OnFocusedChildNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = d as UIElement;
            if (element != null)
            {
                if (!string.IsNullOrEmpty((string)e.NewValue))
                {
                    // The handlers are attached once, when a name is first set.
                    if (string.IsNullOrEmpty((string)e.OldValue))
                    {
                        element.GotKeyboardFocus += Element_GotKeyboardFocus;
                        element.PreviewKeyDown   += Element_PreviewKeyDown;
                    }
				}
                else
                {
					element.GotKeyboardFocus -= Element_GotKeyboardFocus;
					element.PreviewKeyDown   -= Element_PreviewKeyDown;
				}
			}
        }
        #endregion

        #region Event handlers

        private static void Element_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only TreeViewItems are affected; on other elements this handler does nothing. A key
            // is marked handled only when the expansion state actually changes, so Left on a
            // collapsed item and Right on an expanded one pass through to the default TreeView
            // navigation.
            if (sender is TreeViewItem tvi)
            {
                if (tvi.Items.Count > 0 && tvi.IsSelected)
                {
                    if (e.Key == Key.Left)
                    {
                        if (tvi.IsExpanded)
                        {
                            tvi.IsExpanded = false;
							e.Handled      = true;
                        }
					}
                    else if (e.Key == Key.Right)
                    {
                        if (!tvi.IsExpanded)
                        {
                            tvi.IsExpanded = true;
							e.Handled      = true;
                        }
                    }
                }
            }
        }

        private static void Element_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Focus that lands on a descendant bubbles up with a different OriginalSource and is
            // ignored, which also stops the redirect to the named child from triggering this
            // handler again.
            if (e.OriginalSource == sender)
            {
                (sender as System.Windows.Threading.DispatcherObject).Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new System.Action(() =>
                {
                    // Runs after the current focus change has finished, because it is queued
                    // through the dispatcher at Input priority; the child name is read at this
                    // point, not when focus arrived.
                    DependencyObject element = sender as DependencyObject;
                    string childName = (string)element.GetValue(FocusedChildNameProperty);
                    IInputElement child = FindNamedElementInVisualTree(element, childName) as IInputElement;
                    if (child != null)
                        child.Focus();
                }));
            }
        }
        #endregion

        /// <summary>
        /// Searches depth-first in pre-order, checking each child before that child's descendants,
        /// and returns the first element whose Name equals the given name, or null if none does.
        /// </summary>
        private static DependencyObject FindNamedElementInVisualTree(DependencyObject parent, string name)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if ((string)child.GetValue(FrameworkElement.NameProperty) == name)
                    return child;
                child = FindNamedElementInVisualTree(child, name);
                if (child != null)
                    return child;
            }
            return null;
        }
    }
}
