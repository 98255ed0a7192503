// Stand-in for Xceed.Wpf.Toolkit.Core.Input.InputValidationErrorEventArgs and the PropertyGrid namespaces that src/ imports.
using System;

namespace Xceed.Wpf.Toolkit.Core.Input
{
    /// <summary>
    /// Sent with InputValidationError when typed text is not a valid number or is out of range.
    /// </summary>
    public class InputValidationErrorEventArgs : EventArgs
    {
    }
}

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    /// <summary>
    /// Keeps the namespace that src/Windows/HelpAboutWindow.xaml.cs imports; nothing in it is used.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
    /// <summary>
    /// Keeps the namespace that src/Windows/HelpAboutWindow.xaml.cs imports; nothing in it is used.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
