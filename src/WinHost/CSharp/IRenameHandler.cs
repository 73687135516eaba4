namespace WinHost.CSharp
{
    /// <summary>
    /// Checks and applies a new name typed into an <see cref="EditableTextBlock"/>. The item is
    /// the control's DataContext.
    /// </summary>
    public interface IRenameHandler
    {
        /// <summary>A quick check, run on every change of the text while editing.</summary>
        bool IsNameValidSimple(object item, string newName, out string error);

        /// <summary>The full check, run once when the edit is saved.</summary>
        bool IsNameValidComplex(object item, string newName, out string error);

        bool Rename(object item, string newName, out string error);
    }
}
