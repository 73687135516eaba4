using System;
using System.Collections; // ArrayList
using System.Timers;
using System.Reflection; // BindingFlags
using System.Windows;
using System.Windows.Controls; // Panel
using System.Windows.Controls.Primitives; // ToggleButton
using System.Windows.Input;
using System.Windows.Media; // Brush
using System.Windows.Markup; // ContentProperty
using System.Windows.Media.Animation;
using System.Windows.Threading; // Dispatcher

using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Docking;

namespace WinHost.CSharp
{
    /// <summary>
    ///  A strip that restores the
    ///  <see cref="WinHost.CSharp.MenuAnimator" /> when the user clicks the
    ///  pin button. The strip also acts as a region where the user can hover to expand
    ///  the <see cref="WinHost.CSharp.MenuAnimator" />.
    ///
    ///  This is an internal class. Outside classes should not refer to it.
    /// </summary>
    public sealed class MenuAutoHideStrip : UserControl, IDisposable
    {
        /// <summary>
        /// This timer is for hover-expand. It runs on a pool thread, and its callback returns to
        /// the dispatcher.
        /// </summary>
        private Timer mouseTimer;
        /// <summary>
        ///  This control currently only hosts one Dock button. The grid makes it
        ///  more uniform  to have the same visual root as all the other custom
        ///  user controls.
        /// </summary>
        private readonly Grid rootGrid;

        /// <summary>
        ///  This control currently only hosts one "..." button. The UserControl
        ///  wants one child, so we have this.
        /// </summary>
        private readonly Button dotsButton;

        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuAutoHideStrip" /> class.
        /// </summary>
        public MenuAutoHideStrip() {
            // The strip is built in code. Styles are attached in OnVisualParentChanged, once the
            // strip is in a tree where the resources can be found.
            this.rootGrid = new Grid();
            this.dotsButton = new Button();

            this.rootGrid.Children.Add(this.dotsButton);

            this.Content = this.rootGrid;
        }

        /// <summary>
        /// Called when the parent of the current <see cref="FrameworkElement" /> has changed.
        /// </summary>
        /// <param name="oldParent">The previous parent or <c>null</c> if the <see cref="FrameworkElement" /> did
        /// not have a parent.</param>
        protected override void OnVisualParentChanged(DependencyObject oldParent) {
            // Resource references are dynamic, so the styles resolve from the new parent's
            // resources and follow later resource changes, such as a theme switch.
            this.rootGrid.SetResourceReference(StyleProperty, "AutoHideStripHover");
            this.dotsButton.SetResourceReference(StyleProperty, "AutoHideEllipsisButton");
            base.OnVisualParentChanged(oldParent);
        }

        /// <summary>
        /// Measures the desired size of the element for layout
        /// given a constraint size.
        /// </summary>
        /// <param name="constraint">The available size; <see cref="Double.PositiveInfinity" /> can be specified as a value to indicate that the element will size to whatever content is available.</param>
        /// <returns>
        /// The desired size of the element in device-independent pixels.
        /// </returns>
        protected override Size MeasureOverride(Size constraint) {
            Size size = base.MeasureOverride(constraint);
            // A width of 0 means the strip never widens its parent. Only the height comes from the
            // content, and the width comes from what the parent arranges.
            return new Size(0.0, size.Height);
        }

        /// <summary>
        /// Arranges the content of the element.
        /// </summary>
        /// <param name="arrangeBounds">The computed size that is used to arrange the content.</param>
        /// <returns>
        /// The size that is used to arrange this element.
        /// </returns>
        protected override Size ArrangeOverride(Size arrangeBounds) {
            // The grid fills the whole arranged area, so the hover region spans the full width
            // given.
            this.rootGrid.Arrange(new Rect(0.0, 0.0, arrangeBounds.Width, arrangeBounds.Height));

            return base.ArrangeOverride(arrangeBounds);
        }

        #region Public Properties

        private MenuAnimator m_menuAnimator;

        /// <summary>
        /// Gets or sets the <see cref="MenuAnimator" /> that this strip expands.
        /// </summary>
        public MenuAnimator MenuAnimator {
            get {
                return m_menuAnimator;
            }

            set {
                // This is a plain store with no back-link. Link both sides through
                // MenuAnimator.AutoHideStrip.
                m_menuAnimator = value;
            }
        }

        /// <summary>
        /// Expand the docked menu when the mouse pauses over the AutoHide button.
        /// </summary>
        public void ExpandOnHover() {
            // Expanded: IsExpanded == true.
            m_menuAnimator.IsExpanded = true;
        }
        /// <summary>
        /// This stops the timer and forgets it. With no timer pending, it only leaves the field
        /// null.
        /// </summary>
        private void KillHoverTimer() {
            if (mouseTimer != null) {
                mouseTimer.Stop();
            }
            mouseTimer = null;
        }
        #endregion

        #region Overridden Base Implementations


        /// <summary>
        /// Expands the menu when you mouse down on the dock button.
        /// </summary>
        /// <param name="e">Data for the click.</param>
        protected override void OnMouseDown(MouseButtonEventArgs e) {
            if (mouseTimer != null && mouseTimer.Enabled) {
                // Prevent the user picking the Dots button to force
                // an expand while the hover timer is active. That
                // (a) looks weird because just about at the same time,
                // the hover timer is going to expand it again, and
                // (b) might put m_menuAnimator in a state where the
                // animated expands peel each other off awkwardly.
                KillHoverTimer();
            }
            // Expand.
            m_menuAnimator.IsExpanded = true;
            base.OnMouseDown(e);
        }

        internal static double DefaultAutoHideHoverShortDelay = 500; // ms
        internal static double DefaultAutoHideHoverLongDelay = 1000; // ms
        static internal double AutoHideMenuHoverShortDelay;
        static internal double AutoHideMenuHoverLongDelay;

        /// <summary>
        /// This is the width, in device-independent pixels, from the strip's left edge within which
        /// the longer hover delay applies.
        /// </summary>
        internal static double LongDelayLeftMarginWidth = 50; // Device-independent pixels
        /// <summary>
        /// This works like the animator's static constructor. TryParse leaves 0 on failure, so each
        /// fallback is needed, and both delays are in milliseconds.
        /// </summary>
        static MenuAutoHideStrip() {
            try {
                string hoverDelaySetting = System.Configuration.ConfigurationManager.AppSettings["AutoHideMenuHoverShortDelay"];
                if (hoverDelaySetting == null || !(Double.TryParse(hoverDelaySetting, out AutoHideMenuHoverShortDelay))) {
                    AutoHideMenuHoverShortDelay = MenuAutoHideStrip.DefaultAutoHideHoverShortDelay;
                }
                hoverDelaySetting = System.Configuration.ConfigurationManager.AppSettings["AutoHideMenuHoverLongDelay"];
                if (hoverDelaySetting == null || !(Double.TryParse(hoverDelaySetting, out AutoHideMenuHoverLongDelay))) {
                    AutoHideMenuHoverLongDelay = MenuAutoHideStrip.DefaultAutoHideHoverLongDelay;
                }
            } catch (System.Configuration.ConfigurationErrorsException) {
                AutoHideMenuHoverShortDelay = MenuAutoHideStrip.DefaultAutoHideHoverShortDelay;
                AutoHideMenuHoverLongDelay = MenuAutoHideStrip.DefaultAutoHideHoverLongDelay;
            }
        }

        /// <summary>
        /// Expand the docked menu when the mouse pauses over the AutoHide button.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e) {
            if (e == null) {
                throw new ArgumentNullException("e");
            }
            // The strip must sit inside a Window. While that window is inactive, hovering never
            // expands the menu, and the base handler is also skipped.
            if (!(Window.GetWindow(this)).IsActive) {
                // NOTE: We still want the mouse position, so we can't call OnMouseEnter
                // earlier in this routine.
                return;
            }

            // The right place to animate an expand or colappse of the menu is
            // some other place, so we don't deal with it here except to initiate
            // the animation.

            // This part of the function deals with prodding the menu to be
            // moused open if the user pauses the mouse over it. (If not moused
            // open, the user would have had to click on the AutoHide "..." button
            // beforehand.)
            if ((m_menuAnimator.CurrentAnimation == null) && !m_menuAnimator.IsExpanded) {
                // We use a timer so the menu only expands when the mouse
                // stays over the strip for a while.
                mouseTimer = new Timer();
                // AutoReset stays true on this timer, so KillHoverTimer stops it on the first
                // tick. Without that, it would expand again every interval. Both run on the
                // dispatcher, and only for the timer still pending: one that a mouse leave or a
                // click has killed, or a later one, is left alone.
                mouseTimer.Elapsed += (object sender, ElapsedEventArgs args) => {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {
                        if (mouseTimer == sender) {
                            KillHoverTimer();
                            ExpandOnHover();
                        }
                    }));
                };

                // With the defaults, entering at X = 30 waits 1000 ms and entering at X = 80 waits
                // 500 ms.
                if (e.GetPosition(this).X <= LongDelayLeftMarginWidth) {
                    // If the mouse is at the left edge of the strip, the user
                    // may just be passing by, so wait longer before expanding.
                    mouseTimer.Interval = MenuAutoHideStrip.AutoHideMenuHoverLongDelay;
                } else {
                    // Otherwise, use the short delay.
                    mouseTimer.Interval = MenuAutoHideStrip.AutoHideMenuHoverShortDelay;
                }
                mouseTimer.Start();
            }

            // Now that we have the state right (and invoked the animation if there can
            // be one), it's ok to pick up on the fact that the mouse is over us as
            // recorded in the class we derive from.
            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Cancels a pending hover expand when the mouse leaves the AutoHide strip.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e) {
            // Leaving before the delay ends cancels the pending expand. A menu that is already
            // open is left as it is.
            if ((mouseTimer != null) && (mouseTimer.Enabled)) {
                // Prevent the user mousing onto and off the Dots button to force
                // an expand while the hover timer is active. That
                // (a) looks weird because just about at the same time,
                // the hover timer is going to expand it again, and
                // (b) might put m_menuAnimator in a state where the
                // animated expands peel each other off awkwardly.
                KillHoverTimer();
            }
            base.OnMouseLeave(e);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Called from the outside (maybe through using()).
        /// </summary>
        public void Dispose() {
            Dispose(true);
        }

        /// <summary>
        /// Usually called from XAMLs or other .NET code when the container is
        /// shutting down, so things are not happening in any particular order,
        /// and the container may dispose when children are still open.
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing) {
            if (!this.disposed) {
                if (disposing) {
                    // The flag is set before the animator is disposed. The animator disposes this
                    // strip again, and that call returns at once.
                    disposed = true;
                    if (mouseTimer != null) {
                        mouseTimer.Dispose();
                    }
                    if (m_menuAnimator != null) {
                        m_menuAnimator.Dispose();
                    }
                }
            }
        }
        #endregion
    }
}
