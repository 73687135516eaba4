/*
 * A user control that exposes its top-level menu item and the panel holding its header, so callers
 * can fill the header from code.
 */
using System.Windows.Controls;


namespace WinHost.CSharp
{
    public partial class DropDownMenu : UserControl
    {
        public DropDownMenu()
        {
            InitializeComponent();
        }

        public MenuItem TopLevelMenuItem
        {
            get
            {
                return m_TopLevelItem;
            }
        }

        public Panel HeaderContentPanel
        {
            get
            {
                return m_HeaderContentGrid;
            }
        }
    }
}
