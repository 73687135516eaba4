// Stand-in for Telerik UI for WPF, which no package registry serves. MenuAutoHideStrip and
// MenuEditorViewModelBase import these namespaces but use none of their types, so the
// namespaces alone are declared here.
namespace Telerik.Windows
{
}

namespace Telerik.Windows.Controls
{
}

namespace Telerik.Windows.Controls.Docking
{
}
