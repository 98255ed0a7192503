// Stand-in for the diagram library's diagram event arguments and handler.
using System;

namespace Northwoods.GoXam
{
    /// <summary>
    /// Handles a diagram event.
    /// </summary>
    public delegate void DiagramEventHandler(object sender, DiagramEventArgs e);

    /// <summary>
    /// A diagram event; Part is the part concerned (the new or relinked link), or null for events
    /// about the whole selection.
    /// </summary>
    public class DiagramEventArgs : EventArgs
    {
        internal DiagramEventArgs(Part part)
        {
            Part = part;
        }

        public Part Part { get; private set; }
    }
}
