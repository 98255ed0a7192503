using Northwoods.GoXam;
using System.Collections.Generic;

namespace RG.ControlIO.Types
{
    /// <summary>
    /// A copied node with the links coming into it, kept for paste. The four lists are parallel:
    /// entry i of each describes the same link.
    /// </summary>
    public class NodeInfo
    {
        public Node Node;
        public BaseNodeData NodeData;
        public List<Node> NodesIntoDataFrom = new List<Node>();
        public List<string> PortsIdIntoFrom = new List<string>();
        public List<Node> NodesIntoDataTo = new List<Node>();
        public List<string> PortsIdIntoTo = new List<string>();
    }
}
