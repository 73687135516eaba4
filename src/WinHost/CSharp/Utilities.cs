using System.Windows;
using System.Windows.Controls;

namespace WinHost.CSharp
{
    public static class Utilities
    {
        /// <summary>
        /// With the Windows setting "snap pointer to the default button" on, moves the pointer to
        /// the centre of the button. Before the window is loaded, the move waits for its Loaded
        /// event, when the button has its size and place.
        /// </summary>
        public static void CheckSnapToDefaultButton(Window window, Button button)
        {
            if (!SystemParameters.SnapToDefaultButton)
                return;

            if (window.IsLoaded)
            {
                SnapPointerTo(button);
                return;
            }

            RoutedEventHandler loaded = null;
            loaded = (s, e) =>
            {
                window.Loaded -= loaded;
                SnapPointerTo(button);
            };
            window.Loaded += loaded;
        }

        private static void SnapPointerTo(Button button)
        {
            if (PresentationSource.FromVisual(button) == null)
                return;

            // PointToScreen gives device pixels, which is what the pointer position takes.
            Point centre = button.PointToScreen(new Point(button.ActualWidth / 2, button.ActualHeight / 2));
            System.Windows.Forms.Cursor.Position = new System.Drawing.Point((int)centre.X, (int)centre.Y);
        }
    }
}
