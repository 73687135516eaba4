/*
 * Shows a message-box window: a required message, an optional explanation, an image, and up to
 * three buttons. A button appears only when its text is non-empty. The constructor fills in the
 * content, sizes the text panel, picks the default and cancel buttons, and raises the static
 * AlertCreated event. When the window loads, the default button gets focus. When the native window
 * is created, its style and system menu are adjusted. A click records which button closed the
 * window and closes it, and DoCopy puts a plain-text form of the alert on the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;


namespace WinHost.CSharp
{
    public partial class Alert : Window
    {
        /// <summary>
        /// An empty string is accepted and means hide that part. A null throws
        /// ArgumentNullException. Null explanation, otherText and cancelText are rejected before
        /// InitializeComponent; null message and okText are rejected only after it has run.
        /// </summary>
        public Alert(string message, string explanation, ImageSource imageSource, WPFAlertButton defaultButton,
            string okText, string cancelText, string otherText)
        {
            if (explanation == null)
                throw new ArgumentNullException("explanation");
            if (otherText == null)
                throw new ArgumentNullException("otherText");
            if (cancelText == null)
                throw new ArgumentNullException("cancelText");

            InitializeComponent();
            // Focusing the default button is left to the Loaded handler, because that button must
            // already be in a live window before it can take focus.
            this.Loaded += Alert_Loaded;

            m_txtMessage.Text = message ?? throw new ArgumentNullException("message");
            // DoCopy checks whether m_txtExplanation is still in the panel, so removing it here
            // also leaves the explanation out of the copied text.
            if (explanation.Length == 0)
                m_MessagePanel.Children.Remove(m_txtExplanation);
            else
                m_txtExplanation.Text = explanation;
            // The width grows in steps with the total text length, and the last threshold passed
            // wins. For example, a 300-character message plus a 400-character explanation gives
            // 700: that is over 500 but not over 800, so the width is 400.
            m_MessagePanel.MaxWidth = 300;
            int count = message.Length + explanation.Length;
            if (count > 500)
                m_MessagePanel.MaxWidth = 400;
            if (count > 800)
                m_MessagePanel.MaxWidth = 500;
            if (count > 1100)
                m_MessagePanel.MaxWidth = 600;
            if (count > 1400)
                m_MessagePanel.MaxWidth = 700;
            // okText is assigned before its emptiness is checked, so an empty okText still sets
            // the content and then removes the left button.
            m_LeftButton.Content = okText ?? throw new ArgumentNullException("okText");
            if (okText.Length == 0)
                m_ButtonPanel.Children.Remove(m_LeftButton);
            if (otherText.Length == 0)
                m_ButtonPanel.Children.Remove(m_MiddleButton);
            else
                m_MiddleButton.Content = otherText;
            if (cancelText.Length == 0)
                m_ButtonPanel.Children.Remove(m_RightButton);
            else
            {
                m_RightButton.Content = cancelText;
                // Because the right button is the cancel button, Escape clicks it, and
                // Button_Click then records Right.
                m_RightButton.IsCancel = true;
            }

            // A value that matches none of the three cases marks no button as default, so
            // Alert_Loaded focuses nothing.
            switch (defaultButton)
            {
                case WPFAlertButton.Left:
                    m_LeftButton.IsDefault = true;
                    break;
                case WPFAlertButton.Middle:
                    m_MiddleButton.IsDefault = true;
                    break;
                case WPFAlertButton.Right:
                    m_RightButton.IsDefault = true;
                    break;
            }

            m_Image.Source = imageSource;
            m_LeftButton.Click += Button_Click;
            m_MiddleButton.Click += Button_Click;
            m_RightButton.Click += Button_Click;
            // This is raised once the constructor has configured the window but before it is
            // shown, with the new alert as sender.
            AlertCreated?.Invoke(this, new EventArgs());

        }

        /// <summary>
        /// Checks the buttons in the order left, middle, right, and stops at the first default one.
        /// It focuses that button and passes it, with this window, to
        /// Utilities.CheckSnapToDefaultButton.
        /// </summary>
        private void Alert_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_LeftButton.IsDefault)
            {
                m_LeftButton.Focus();
                Utilities.CheckSnapToDefaultButton(this, m_LeftButton);
            }
            else if (m_MiddleButton.IsDefault)
            {
                m_MiddleButton.Focus();
                Utilities.CheckSnapToDefaultButton(this, m_MiddleButton);
            }
            else
            {
                if (!m_RightButton.IsDefault)
                    return;
                m_RightButton.Focus();
                Utilities.CheckSnapToDefaultButton(this, m_RightButton);
            }
        }

        /// <summary>
        /// Runs after the native window handle exists, which the Win32 calls below need.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            IntPtr handle = new WindowInteropHelper(this).Handle;
            uint windowLong = (uint)NativeMethods.GetWindowLong(handle, NativeMethods.GWL_EXSTYLE);
            // ORing with 1U sets one extended-style bit, and ANDing with 4294967039U clears one
            // other bit; every other bit is kept.
            uint newLong = (windowLong | 1U) & 4294967039U;
            NativeMethods.SetWindowLongPtr(new HandleRef(this, handle), NativeMethods.GWL_EXSTYLE,
                (IntPtr)(long)newLong);
            // Sends message 128 twice with null lParam, first with wParam 0 and then with wParam
            // 1.
            NativeMethods.SendMessage(handle, 128U, IntPtr.Zero, IntPtr.Zero);
            NativeMethods.SendMessage(handle, 128U, (IntPtr)1U, IntPtr.Zero);
            // SWP_FRAMECHANGED applies the new extended style now, while the NOSIZE, NOMOVE and
            // NOZORDER flags keep the size, position and stacking order.
            NativeMethods.SetWindowPos(handle, IntPtr.Zero, 0, 0, 0, 0,
                NativeMethods.SWP_NOSIZE | NativeMethods.SWP_NOMOVE | NativeMethods.SWP_NOZORDER | NativeMethods.SWP_FRAMECHANGED);
            // Passing false returns the window's own system menu. Four command ids each get flag
            // 2, and DrawMenuBar redraws the menu bar afterwards.
            IntPtr systemMenu = NativeMethods.GetSystemMenu(handle, false);
            NativeMethods.EnableMenuItem(systemMenu, 61488U, 2U);
            NativeMethods.EnableMenuItem(systemMenu, 61472U, 2U);
            NativeMethods.EnableMenuItem(systemMenu, 61440U, 2U);
            NativeMethods.EnableMenuItem(systemMenu, 61728U, 2U);
            NativeMethods.DrawMenuBar(handle);
        }

        /// <summary>
        /// Any sender other than the left or middle button is counted as Right.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {

            m_DismissButton = sender == m_LeftButton
                ? WPFAlertButton.Left
                : (sender == m_MiddleButton ? WPFAlertButton.Middle : WPFAlertButton.Right);

            try
            {
                // Setting DialogResult throws InvalidOperationException when the window was not
                // shown with ShowDialog. The catch then closes it directly, so the window closes
                // either way.
                DialogResult = true;
            }
            catch (InvalidOperationException)
            {
                Close();
            }
        }


        private WPFAlertButton m_DismissButton;
        /// <summary>
        /// Valid only after a button click; before that it holds the default value of
        /// WPFAlertButton.
        /// </summary>
        public WPFAlertButton DismissButton
        {
            get
            {
                return m_DismissButton;
            }
        }


        /// <summary>
        /// The event is static, so a handler subscribes once for every alert and stays referenced
        /// until it is removed.
        /// </summary>
        public static event EventHandler AlertCreated;


        public string AlertCaption
        {
            get
            {
                return Title;
            }
            set
            {
                Title = value;
            }
        }


        /// <summary>
        /// Builds the message, then the explanation if it is still shown, then each visible button
        /// label in brackets with underscores removed. For example, message "Save?", no
        /// explanation, and buttons "_Save" and "Cancel" give "Save?", two newlines, then
        /// "[Save][Cancel]".
        /// </summary>
        private void DoCopy(object sender, ExecutedRoutedEventArgs e)
        {
            string text = "";

            // Copy main instruction text
            if (m_txtMessage != null)
                text = m_txtMessage.Text;
            if (m_MessagePanel.Children.Contains(m_txtExplanation))
                text = text + Environment.NewLine + Environment.NewLine + m_txtExplanation.Text;
            text = text + Environment.NewLine + Environment.NewLine;

            // Copy buttons in []
            if (m_ButtonPanel.Children.Contains(m_LeftButton))
            {
                var leftButtonText = (m_LeftButton.Content as string);
                text = text + "[" + leftButtonText.Replace( "_", "") + "]";
            }
            if (m_ButtonPanel.Children.Contains(m_MiddleButton))
            {
                var middleButtonText = (m_MiddleButton.Content as string);
                text = text + "[" + middleButtonText.Replace("_", "") + "]";
            }
            if (m_ButtonPanel.Children.Contains(m_RightButton))
            {
                var rightButtonText = (m_RightButton.Content as string);
                text = text + "[" + rightButtonText.Replace("_", "") + "]";
            }

            // Only these two exception types are swallowed; any other clipboard error propagates
            // to the caller.
            try
            {
                Clipboard.SetText(text);
            }
            catch (ArgumentNullException)
            {
                // data is null
            }
            catch (COMException)
            {
                // This exception is known to be harmless.  It happens when another application on the system fails to respond to a request to the clipboard.
            }
        }
    }
}
