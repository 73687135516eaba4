/*
 * A user control that exposes the parts defined in its XAML: the top-level menu item, the check
 * box itself, and the check box tooltip, which is read back as a string.
 */
using System.Windows.Controls;


namespace WinHost.CSharp
{
    public partial class CheckBoxMenu : UserControl
    {
        public CheckBoxMenu()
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

        public string CheckBoxToolTip
        {
            get
            {
                return m_CheckBox.ToolTip.ToString();
            }

            set
            {
                m_CheckBox.ToolTip = value;
            }
        }

        public CheckBox SelectCheckBox
        {
            get
            {
                return m_CheckBox;
            }
        }
    }
}
