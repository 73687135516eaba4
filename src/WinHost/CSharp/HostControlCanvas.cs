namespace WinHost.CSharp
{
    using System;
    using System.Collections;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>Class that host controls can be added to, like a canvas.</summary>
    public class HostControlCanvas : Canvas, IHostControlContainer
    {
        #region IHostControlContainer Members

        /// <summary>Adds the specified FrameElement control to the canvas if it is not on the canvas already.</summary>
        /// <param name="control">FrameElement control to add.</param>
        public void AddHostControl(FrameworkElement control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            // A control already on this canvas is left as is, so it is not removed and re-added.
            // Otherwise it is detached first, because a WPF element can have only one logical
            // parent and Children.Add fails while it still has one.
            if (control.Parent == this)
            {
                return;
            }

            // remove from previous container
            HostControlCanvas.RemoveHostControlFromContainer(control);

            // add to canvas
            this.Children.Add(control);
        }

        /// <summary>Removes the specified FrameworkElement, if it is hosted on the canvas.</summary>
        /// <param name="control">FrameworkElement control to remove.</param>
        public void RemoveHostControl(FrameworkElement control)
        {
            this.Children.Remove(control);
        }

        /// <summary>Returns a list of the all the controls hosted on the canvas.</summary>
        /// <returns>They control list.</returns>
        public ArrayList HostControls()
        {
            // Returns a copy, so changing the returned list does not change the canvas.
            return new ArrayList(this.Children);
        }
        #endregion IHostControlContainer Members

        /// <summary>Static method that finds controls parent and removes so it can be hosted by another container.</summary>
        /// <param name="control">Control to remove from its parent container.</param>
        public static void RemoveHostControlFromContainer(FrameworkElement control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            // Only parents that implement IHostControlContainer are detached; a control held by
            // any other parent stays there.
            if (control.Parent is IHostControlContainer parent)
            {
                parent.RemoveHostControl(control);
            }
        }
    }
}
