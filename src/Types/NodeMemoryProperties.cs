using ControlIO.Engine;

namespace RG.ControlIO.Types
{
    /// <summary>
    /// A memory address reserved by this program: the area, the node class name and the address.
    /// </summary>
    public class NodeMemoryProperties
    {
        public MemoryType MemoryType;
        public string Nodetype;
        public int MemAddress;
    }
}
