/*
 * A text label that can be renamed in place. A single click on an item that is already selected
 * starts a half-second timer. When the timer fires, IsEditing turns on, unless a double click or a
 * drag has stopped it first. When the edit text box loads, it records the old text and takes
 * focus. Return saves, Escape restores the old text, and losing focus also saves. Validation and
 * renaming are passed to RenameHandler together with DataContext. The IDataErrorInfo indexer
 * reports the simple validation error for Text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Threading;


namespace WinHost.CSharp
{
    public partial class EditableTextBlock : UserControl, IDataErrorInfo
    {
        /// <summary>
        /// RenameHandler has no default value, so it stays null until it is set.
        /// </summary>
        public static readonly DependencyProperty RenameHandlerProperty;
        public static readonly DependencyProperty TextProperty;
        public static readonly DependencyProperty IsSelectedProperty;
        public static readonly DependencyProperty IsEditableProperty;
        public static readonly DependencyProperty IsEditingProperty;
        public static readonly DependencyProperty TextDecorationsProperty;
        private string _oldText;
        private DispatcherTimer editTimer;
        /// <summary>
        /// While this is true, the edit box keeps keyboard focus instead of trying to save again.
        /// </summary>
        private bool _savingChanges;

        static EditableTextBlock()
        {
            RenameHandlerProperty = DependencyProperty.Register("RenameHandler", typeof(IRenameHandler), typeof(EditableTextBlock));
            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(EditableTextBlock), new PropertyMetadata(""));
            IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(false));
            IsEditableProperty = DependencyProperty.Register("IsEditable", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(true));
            IsEditingProperty = DependencyProperty.Register("IsEditing", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(false));
            TextDecorationsProperty = DependencyProperty.Register("TextDecorations", typeof(TextDecorationCollection), typeof(EditableTextBlock),
                new FrameworkPropertyMetadata(null));
        }

        public EditableTextBlock()
        {
            InitializeComponent();
            Focusable = true;
            // A null FocusVisualStyle means no focus rectangle is drawn when the control has
            // focus.
            FocusVisualStyle = null;
        }

        #region Properties
        public IRenameHandler RenameHandler
        {
            get { return (IRenameHandler)GetValue(RenameHandlerProperty); }
            set { SetValue(RenameHandlerProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            set { SetValue(IsEditingProperty, value); }
        }

        public TextDecorationCollection TextDecorations
        {
            get { return (TextDecorationCollection)GetValue(TextDecorationsProperty); }
            set { SetValue(TextDecorationsProperty, value); }
        }
        #endregion


        #region Event Handlers
        private void TextBlock_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsEditable)
                return;

            // The second click of a double click stops any pending timer, so double-clicking never
            // starts an edit.
            if (e.ClickCount > 1)
            {
                if (editTimer != null)
                    editTimer.Stop();

                return;
            }

            // Reads the inherited Selector.IsSelectionActive value; a null result counts as
            // active.
            var isSelectionActive = (bool?)GetValue(System.Windows.Controls.Primitives.Selector.IsSelectionActiveProperty);

            // Editing needs the item to be selected already, so the first click only selects and a
            // later single click starts the timer. Marking the event handled keeps this click from
            // reaching other handlers.
            if (IsSelected && !IsEditing && (isSelectionActive ?? true))
            {
                // The timer is created once and reused, and each tick stops it, so it behaves as a
                // one-shot.
                if (editTimer == null)
                {
                    editTimer = new DispatcherTimer();
                    editTimer.Interval = TimeSpan.FromSeconds(.5);
                    editTimer.Tick += EditTimer_Tick;
                }

                editTimer.Start();
                e.Handled = true;
            }
        }

        private void EditTimer_Tick(object sender, EventArgs e)
        {
            editTimer.Stop();
            // Checks the state again, because the selection or editing state may have changed
            // during the half-second wait.
            if (IsSelected && !IsEditing)
            {
                IsEditing = true;
                BringIntoView();
            }
        }

        private void TextBlock_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Moving the mouse with the left button pressed counts as a drag and cancels the
            // pending edit.
            if (e.LeftButton == MouseButtonState.Pressed && editTimer != null)
                editTimer.Stop();
        }

        private void TextBox_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var b = sender as TextBox;
            if (b != null)
                b.SelectAll();

            e.Handled = true;
        }

        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Stores the text as it was when editing began, for Escape to restore and for
            // SaveChanges to compare.
            _oldText = Text;
            var b = sender as TextBox;
            if (b != null)
            {
                b.Focus();
                b.SelectAll();
            }
        }

        private void TextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (_savingChanges)
            {
                e.Handled = true;
                return;
            }
            if (IsEditing)
            {
                // When the save fails, the text is selected and the focus change is cancelled, so
                // the user stays in the box to correct it.
                if (!SaveChanges())
                {
                    ((TextBox)sender).SelectAll();
                    e.Handled = true; // don't end editing if invalid
                }
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The return value is ignored; a failed save simply leaves IsEditing true.
                SaveChanges();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                // Editing ends first, then the text is put back to its value from when editing
                // began.
                IsEditing = false;
                Text = _oldText;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Save changes.
        /// </summary>
        /// <returns>Whether the changes were saved (could be false if the entered name is invalid)</returns>
        private bool SaveChanges()
        {
            // Both flag changes are queued on the dispatcher rather than applied now. The flag is
            // set to true and then back to false in queue order, so dispatcher work queued by this
            // method runs while it is true.
            Dispatcher.BeginInvoke(new Action(() => _savingChanges = true));
            try
            {
                // Unchanged text ends editing without calling RenameHandler.
                if (Text == _oldText)
                {
                    IsEditing = false;
                    return true;
                }

                string error;
                // The error text from both calls is discarded here; a false from either one leaves
                // editing on.
                if (!RenameHandler.IsNameValidComplex(DataContext, Text, out error))
                    return false;

                if (RenameHandler.Rename(DataContext, Text, out error))
                {
                    IsEditing = false;
                    return true;
                }
                return false;
            }
            finally
            {
                Dispatcher.BeginInvoke(new Action(() => _savingChanges = false));
            }
        }
        #endregion

        #region IDataErrorInfo Implementation
        public string Error
        {
            // There is never an object-level error; only per-property errors are reported, through
            // the indexer.
            get { return null; }
        }

        public string this[string columnName]
        {
            get
            {
                string error;
                // Only the "Text" column is validated, using the simple check; every other name
                // returns null, meaning no error.
                if (columnName == "Text" && !RenameHandler.IsNameValidSimple(DataContext, Text, out error))
                {
                    return error;
                }
                return null;
            }
        }
        #endregion
    }
}
