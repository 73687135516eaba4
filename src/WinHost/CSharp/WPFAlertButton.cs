namespace WinHost.CSharp
{
    /// <summary>
    /// The buttons start at 1, so the default value, 0, means that no button was clicked.
    /// </summary>
    public enum WPFAlertButton
    {
        Left = 1,
        Middle = 2,
        Right = 3,
    }
}
