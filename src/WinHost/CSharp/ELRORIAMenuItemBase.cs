namespace WinHost.CSharp
{
    using System.Windows.Controls;

    /// <summary>
    /// A menu item that <see cref="CustomMenuGrid"/> places: the other and none items get rows of
    /// their own below the regular items.
    /// </summary>
    public class ELRORIAMenuItemBase : MenuItem
    {
        public bool IsCustomMenuOtherItem { get; set; }

        public bool IsCustomMenuNoneItem { get; set; }
    }
}
