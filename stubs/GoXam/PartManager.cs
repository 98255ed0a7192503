// Stand-in for the diagram library's part manager: makes a Node or Link for each data object of
// the model as soon as it is added, and drops it when the data leaves.
using System.Collections.Generic;
using System.Linq;
using Northwoods.GoXam.Model;

namespace Northwoods.GoXam
{
    /// <summary>
    /// Keeps one part per node and link data object of the diagram's model.
    /// </summary>
    public class PartManager
    {
        private readonly Diagram diagram;
        private readonly Dictionary<object, Node> nodes = new Dictionary<object, Node>();
        private readonly Dictionary<object, Link> links = new Dictionary<object, Link>();

        internal PartManager(Diagram diagram)
        {
            this.diagram = diagram;
        }

        /// <summary>
        /// The node made for the data object, or null.
        /// </summary>
        public Node FindNodeForData(object nodedata, DiagramModel model)
        {
            Node node;
            return nodedata != null && nodes.TryGetValue(nodedata, out node) ? node : null;
        }

        internal Link FindLinkForData(object linkdata)
        {
            Link link;
            return linkdata != null && links.TryGetValue(linkdata, out link) ? link : null;
        }

        /// <summary>
        /// Drops every part and makes them again from the model.
        /// </summary>
        internal void Rebuild()
        {
            foreach (Part part in nodes.Values.Cast<Part>().Concat(links.Values).ToList())
            {
                Remove(part);
            }
            nodes.Clear();
            links.Clear();
            DiagramModel model = diagram.Model;
            if (model == null)
            {
                return;
            }
            foreach (object data in model.NodesSource)
            {
                AddNode(data);
            }
            foreach (object data in model.LinksSource)
            {
                AddLink(data);
            }
        }

        internal void OnModelChanged(ModelChange change, object data)
        {
            switch (change)
            {
                case ModelChange.NodeAdded:
                    AddNode(data);
                    break;
                case ModelChange.NodeRemoved:
                    Remove(nodes[data]);
                    nodes.Remove(data);
                    break;
                case ModelChange.LinkAdded:
                    AddLink(data);
                    break;
                case ModelChange.LinkRemoved:
                    Remove(links[data]);
                    links.Remove(data);
                    break;
                case ModelChange.LinkChanged:
                    links[data].InvalidateRoute();
                    break;
                case ModelChange.Reset:
                    Rebuild();
                    break;
            }
        }

        private void AddNode(object data)
        {
            Node node = new Node(diagram, data, diagram.FindNodeTemplate(diagram.Model.GetCategory(data)));
            nodes[data] = node;
            diagram.Panel.PartsLayer.Children.Add(node);
            node.Build();
            node.InvalidateLinks();
        }

        private void AddLink(object data)
        {
            Link link = new Link(diagram, data, diagram.LinkTemplate);
            links[data] = link;
            diagram.Panel.PartsLayer.Children.Add(link);
            link.Build();
        }

        private void Remove(Part part)
        {
            part.IsSelected = false;
            part.Detach();
            diagram.Panel.PartsLayer.Children.Remove(part);
        }
    }
}
