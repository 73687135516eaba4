using System.Windows.Controls;

namespace WinHost.CSharp
{
    /// <summary>
    /// The item container that <see cref="VisualListBox"/> makes for each of its items.
    /// </summary>
    public class VisualListBoxItem : ListBoxItem
    {
    }
}
