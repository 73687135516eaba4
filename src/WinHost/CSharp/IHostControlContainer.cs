namespace WinHost.CSharp
{
    using System.Collections;
    using System.Windows;

    /// <summary>A container that host controls can be added to and removed from.</summary>
    public interface IHostControlContainer
    {
        void AddHostControl(FrameworkElement control);

        void RemoveHostControl(FrameworkElement control);

        ArrayList HostControls();
    }
}
