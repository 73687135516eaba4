/*
 * Provides a ListBox whose item containers carry a tooltip made of a 256-pixel image with a
 * caption bound to ShortTitle, and which raises a signal when a drag rests on one item. VCFinder
 * supplies two visual-tree walks: a depth-first search by name, used in OnApplyTemplate to restyle
 * the template's ScrollViewer, and an upward walk by type, used by ItemAtPoint to turn a drag
 * position into its ListBoxItem. OnDragEnter and OnDragOver share the last hovered item and the
 * tick it was first seen, and DragHover fires once the pointer has stayed on one item long enough.
 * ItemAdded is raised each time a container is built.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Specialized;
using System.Windows.Shapes;

namespace WinHost.CSharp {
    /// <summary>
    /// Supports resolving parent and visual child control references via templates.
    /// </summary>
    public static class VCFinder {
        /// <summary>
        /// Returns visual child object instance in visual tree using specified name.
        /// </summary>
        /// <typeparam name="T">Type of object</typeparam>
        /// <param name="parent">Parent control for the current visual tree scope</param>
        /// <param name="name">Name of object in visual tree needed</param>
        /// <returns>Object instance if found, null if not</returns>
        public static T FindVisualChildByName<T>(DependencyObject parent, string name) where T : DependencyObject {
            // The search is depth-first and pre-order: each child's name is tested before its own
            // subtree is searched, so the first match in that order wins and later siblings are
            // not visited.
            T result;
            DependencyObject child;
            string childname;
            int childCount = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < childCount; i++) {
                child = VisualTreeHelper.GetChild(parent, i);
                childname = child.GetValue(FrameworkElement.NameProperty) as string;

                if (childname == name) {
                    return child as T;
                }
                result = FindVisualChildByName<T>(child, name);
                if (result != null) {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Find a parent control of parameterized type T in the current visual tree scope.
        /// </summary>
        /// <typeparam name="T">Object type of resulting control.</typeparam>
        /// <param name="child">Starting control (child)</param>
        /// <returns>Object of parameterized type, or null.</returns>
        public static T FindParentControl<T>(DependencyObject child)
            where T : DependencyObject {
            // The walk starts from the parent of child, never child itself, and ends when
            // GetParent returns null at the root, because IsInstanceOfType(null) is false.
            T result = null;
            while (child != null) {
                child = VisualTreeHelper.GetParent(child);
                if (typeof(T).IsInstanceOfType(child)) {
                    result = child as T;
                    break;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Carries the ListBoxItem that the pointer has rested on during a drag, for DragHover
    /// handlers.
    /// </summary>
    public class DragHoverEventArgs : EventArgs {
        private ListBoxItem item;

        public ListBoxItem Item {
            get { return item; }
            set { item = value; }
        }

        public DragHoverEventArgs(ListBoxItem eventItem) {
            Item = eventItem;
        }
    }

    /// <summary>
    /// m_LastDragOverItem and m_LastDragTick persist across drag events, and OnDragOver compares
    /// the item under the pointer against them to time the hover.
    /// </summary>
    public class VisualListBox : ListBox {
        private ListBoxItem m_LastDragOverItem;
        private uint m_LastDragTick = 0;

        /// <summary>
        /// Raised on every DragOver once the pointer has stayed on the same item for more than 1000
        /// ticks, so handlers receive it repeatedly while the hover lasts, not just once.
        /// </summary>
        public event EventHandler<DragHoverEventArgs> DragHover;

        /// <summary>
        /// Raised with the new container as sender, before the container is returned to the item
        /// generator.
        /// </summary>
        public event EventHandler ItemAdded;

        public VisualListBox() : base() {
            // Extended selection lets Shift and Ctrl add ranges and single items to the selection.
            SelectionMode = System.Windows.Controls.SelectionMode.Extended;
        }

        /// <summary>
        /// Returning false means every item, even one that is already a ListBoxItem, gets a fresh
        /// container from GetContainerForItemOverride.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item) {
            return false;
        }

        /// <summary>
        /// The tooltip is nested as ToolTip, then border, then grid g, which layers the image under
        /// a bottom-aligned caption border; the caption grid in turn layers a rounded rectangle
        /// under the text. FindResource throws if any of the style or effect keys is missing.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride() {
            VisualListBoxItem lbi;
            Rectangle tb;
            Grid tbGrid;
            Border tbBorder;

            // image overlay of main image
            Image img = new Image() {
                Name = "TTImg",
                Width = 256,
                Height = 256
            };

            // tooltip image border
            Border border = new Border() {
                Margin = new Thickness(5),
                Padding = new Thickness(3),
                BorderThickness = new Thickness(1),
                BorderBrush = Brushes.Black
            };

            // tooltip widget
            ToolTip toolTip = new ToolTip() {
                Content = border
            };

            // list widget
            lbi = new VisualListBoxItem() {
                Padding = new Thickness(3),
                Style = (Style)Application.Current.FindResource("ELRORIAVisualListBoxItemStyle"),
                AllowDrop = true
            };

            // tooltip grid
            tbGrid = new Grid();

            // tb_shadow box
            tb = new Rectangle() {
                Stroke = SystemColors.ActiveBorderBrush,
                StrokeThickness = 1,
                Fill = SystemColors.GradientActiveCaptionBrush,
                RadiusX = 12,
                RadiusY = 12,                
                Effect = ((System.Windows.Media.Effects.Effect)Application.Current.FindResource("ELRORIAVisualToolTipDropShadow"))
            };

            tbGrid.Children.Add(tb);

            // the text
            TextBlock text = new TextBlock() {
                FontSize = 16,
                Margin = new Thickness(16, 2, 16, 2),
                MaxWidth = 220,
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Center,
                Foreground = SystemColors.ActiveCaptionTextBrush
            };
            // No Source is given, so ShortTitle is resolved against the data context the text
            // block inherits.
            text.SetBinding(TextBlock.TextProperty, new Binding() {
                Path = new PropertyPath("ShortTitle")
            });
            tbGrid.Children.Add(text);

            // the border holds the text grid, centers the grid, aligns in parent to bottom
            tbBorder = new Border() {
                Margin = new Thickness(0, 0, 0, 50),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                Child = tbGrid
            };

            // setup tooltip grid, this supports overlaying
            Grid g = new Grid();

            // add tooltip image
            g.Children.Add(img);

            // overlay text grid
            g.Children.Add(tbBorder);

            lbi.ToolTip = toolTip;

            // The tooltip appears after 500 ms, stays up for up to 60 seconds and opens below the
            // item.
            ToolTipService.SetInitialShowDelay(element: lbi, value: 500);
            ToolTipService.SetShowDuration(element: lbi, value: 60000);
            ToolTipService.SetPlacement(element: lbi, value: System.Windows.Controls.Primitives.PlacementMode.Bottom);

            // the tooltip...
            border.Child = g;

            // signal
            ItemAdded?.Invoke(lbi, EventArgs.Empty);

            return lbi;
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e) {
            if (e == null) throw new ArgumentNullException("e");

            base.OnItemsChanged(e);

            // On any Add action the view scrolls to the last entry in Items, wherever the new item
            // was inserted.
            if (e.Action == NotifyCollectionChangedAction.Add) {
                ScrollIntoView(Items[(Items.Count - 1)]);
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e) {
            Focus();
            base.OnMouseDown(e);
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            Style visualListBoxScrollViewerStyle = (Style)Application.Current.FindResource("ELRORIAVisualListBoxScrollViewerStyle");
            if (visualListBoxScrollViewerStyle != null) {
                // The search begins at this control and runs after base.OnApplyTemplate, so it
                // sees the template that was just applied.
                ScrollViewer scrollViewer = VCFinder.FindVisualChildByName<ScrollViewer>(this, String.Empty);
                if (scrollViewer != null) {
                    scrollViewer.Style = visualListBoxScrollViewerStyle;
                }
            }
        }

        private ListBoxItem ItemAtPoint(Point point) {
            // InputHitTest takes a point in this control's coordinates, which matches
            // e.GetPosition(this) in the drag handlers.
            UIElement elem = InputHitTest(point) as UIElement;
            if (elem != null) {
                // The hit element is usually a part inside the item's template, so the walk climbs
                // to the enclosing container.
                return VCFinder.FindParentControl<ListBoxItem>(elem);
            }
            return null;
        }

        protected override void OnDragEnter(DragEventArgs e) {
            if (e == null) throw new ArgumentNullException("e");
            // Marked handled so the routed drag event stops at this control.
            e.Handled = true;
            Point point = e.GetPosition(this);
            // Starts the hover clock for whatever item lies under the pointer on entry, which may
            // be null.
            m_LastDragOverItem = ItemAtPoint(point);
            m_LastDragTick = NativeMethods.GetTickCount();
        }

        protected override void OnDragOver(DragEventArgs e) {
            if (e == null) throw new ArgumentNullException("e");
            e.Handled = true;
            Point point = e.GetPosition(this);
            ListBoxItem item = ItemAtPoint(point);
            if (item != null) {
                if (item == m_LastDragOverItem) {
                    // Unsigned subtraction, so a counter that wraps still gives the right
                    // difference; for example, entering at 5000 and reaching 6200 on the same item
                    // gives 1200, which is over 1000, so DragHover fires.
                    uint tick = NativeMethods.GetTickCount() - m_LastDragTick;
                    if (tick > 1000.0) {
                        DragHover?.Invoke(this, new DragHoverEventArgs(item));
                    }
                } else {
                    // Moving onto a different item restarts the clock for that item.
                    m_LastDragOverItem = item;
                    m_LastDragTick = NativeMethods.GetTickCount();
                }
            } else {
                // Over empty space nothing is tracked; the next item reached differs from null,
                // which takes the restart branch above.
                m_LastDragOverItem = null;
                m_LastDragTick = uint.MaxValue;
            }
        }
    }
}
