// Stand-in for the diagram library's graph model: node and link data held in their collections,
// nodes found by key, links by their From and To keys and port ids, XML load and save through the
// data's own methods, and undoable adds, removes and property changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace Northwoods.GoXam.Model
{
    /// <summary>
    /// A model of nodes and links. Node data derive from GraphLinksModelNodeData&lt;NodeKey&gt;,
    /// link data from GraphLinksModelLinkData&lt;NodeKey, PortKey&gt;.
    /// </summary>
    public class GraphLinksModel<NodeType, NodeKey, PortKey, LinkType> : DiagramModel
    {
        private IList nodes = new ObservableCollection<NodeType>();
        private IList links = new ObservableCollection<LinkType>();
        private readonly Dictionary<NodeKey, object> nodesByKey = new Dictionary<NodeKey, object>();
        private int lastKey;

        public GraphLinksModel()
        {
            LinkFromPath = "From";
            LinkToPath = "To";
        }

        /// <summary>
        /// Name of the link data property holding the from node's key.
        /// </summary>
        public string LinkFromPath { get; set; }

        /// <summary>
        /// Name of the link data property holding the to node's key.
        /// </summary>
        public string LinkToPath { get; set; }

        public override IEnumerable NodesSource
        {
            get { return nodes; }
            set
            {
                foreach (object n in nodes)
                {
                    ((INotifyPropertyChanged)n).PropertyChanged -= OnDataPropertyChanged;
                }
                // This stub keeps the collection as given and never listens to its
                // CollectionChanged event, so node data added to or removed from it directly stay
                // unknown to nodesByKey and to the diagram. GoXam's own model, by contrast,
                // follows a source that implements INotifyCollectionChanged.
                nodes = value as IList ?? new ObservableCollection<NodeType>(value.Cast<NodeType>());
                nodesByKey.Clear();
                foreach (object n in nodes)
                {
                    nodesByKey[NodeData(n).Key] = n;
                    ((INotifyPropertyChanged)n).PropertyChanged += OnDataPropertyChanged;
                }
                ClearUndoHistory();
                RaiseChanged(ModelChange.Reset, null);
            }
        }

        public override IEnumerable LinksSource
        {
            get { return links; }
            set
            {
                foreach (object l in links)
                {
                    ((INotifyPropertyChanged)l).PropertyChanged -= OnDataPropertyChanged;
                }
                // As with NodesSource, link data added to or removed from this collection directly
                // are not seen by this stub, unlike GoXam, which follows an
                // INotifyCollectionChanged source.
                links = value as IList ?? new ObservableCollection<LinkType>(value.Cast<LinkType>());
                foreach (object l in links)
                {
                    ((INotifyPropertyChanged)l).PropertyChanged += OnDataPropertyChanged;
                }
                ClearUndoHistory();
                RaiseChanged(ModelChange.Reset, null);
            }
        }

        /// <summary>
        /// Adds the node; a null key or a key already in use is replaced by a new unique one.
        /// </summary>
        public override void AddNode(object nodedata)
        {
            GraphLinksModelNodeData<NodeKey> data = NodeData(nodedata);
            if (EqualityComparer<NodeKey>.Default.Equals(data.Key, default(NodeKey)) || nodesByKey.ContainsKey(data.Key))
            {
                NodeKey key;
                do
                {
                    key = XHelper.FromString<NodeKey>((++lastKey).ToString());
                }
                while (nodesByKey.ContainsKey(key));
                data.Key = key;
            }
            InsertNode(nodedata, nodes.Count);
        }

        /// <summary>
        /// Removes the node and every link connected to it.
        /// </summary>
        public void RemoveNode(NodeType nodedata)
        {
            DeleteNode(nodedata);
        }

        public void AddLink(LinkType linkdata)
        {
            InsertLink(linkdata, links.Count);
        }

        public void RemoveLink(LinkType linkdata)
        {
            DeleteLink(linkdata);
        }

        /// <summary>
        /// Adds the data of every child element of root: each element goes to both allocators, and
        /// each object they return (null is skipped) reads itself with LoadFromXElement. Nodes are
        /// added before links.
        /// </summary>
        public void Load<N, L>(XElement root, Func<XElement, N> nodeallocator, Func<XElement, L> linkallocator)
            where N : NodeType
            where L : LinkType
        {
            List<object> newLinks = new List<object>();
            foreach (XElement e in root.Elements())
            {
                N n = nodeallocator(e);
                if (n != null)
                {
                    NodeData(n).LoadFromXElement(e);
                    AddNode(n);
                }
                L l = linkallocator(e);
                if (l != null)
                {
                    LinkData(l).LoadFromXElement(e);
                    newLinks.Add(l);
                }
            }
            foreach (object l in newLinks)
            {
                InsertLink(l, links.Count);
            }
        }

        /// <summary>
        /// An element named rootname holding MakeXElement of every node of type N, then of every
        /// link of type L.
        /// </summary>
        public XElement Save<N, L>(XName rootname, XName nodename, XName linkname)
            where N : NodeType
            where L : LinkType
        {
            XElement root = new XElement(rootname);
            foreach (object n in nodes)
            {
                if (n is N)
                {
                    root.Add(NodeData(n).MakeXElement(nodename));
                }
            }
            foreach (object l in links)
            {
                if (l is L)
                {
                    root.Add(LinkData(l).MakeXElement(linkname));
                }
            }
            return root;
        }

        internal override object FindNodeForKey(object key)
        {
            object n;
            return key != null && nodesByKey.TryGetValue((NodeKey)key, out n) ? n : null;
        }

        internal override string GetCategory(object nodedata)
        {
            if (string.IsNullOrEmpty(NodeCategoryPath))
            {
                return NodeData(nodedata).Category;
            }
            object category = ReadProperty(nodedata, NodeCategoryPath);
            return category != null ? category.ToString() : null;
        }

        internal override Point GetLocation(object nodedata)
        {
            return NodeData(nodedata).Location;
        }

        internal override void SetLocation(object nodedata, Point location)
        {
            NodeData(nodedata).Location = location;
        }

        internal override object GetLinkEnd(object linkdata, bool from, out string portId)
        {
            GraphLinksModelLinkData<NodeKey, PortKey> data = LinkData(linkdata);
            portId = XHelper.ToText(from ? data.FromPort : data.ToPort);
            return FindNodeForKey(ReadProperty(linkdata, from ? LinkFromPath : LinkToPath));
        }

        internal override IEnumerable<object> GetLinks(object nodedata, bool into, bool outOf)
        {
            NodeKey key = NodeData(nodedata).Key;
            List<object> result = new List<object>();
            foreach (object l in links)
            {
                if ((into && Equals(ReadProperty(l, LinkToPath), key)) || (outOf && Equals(ReadProperty(l, LinkFromPath), key)))
                {
                    result.Add(l);
                }
            }
            return result;
        }

        internal override object AddLinkBetween(object fromdata, string fromPortId, object todata, string toPortId)
        {
            LinkType l = Activator.CreateInstance<LinkType>();
            WriteProperty(l, LinkFromPath, NodeData(fromdata).Key);
            WriteProperty(l, LinkToPath, NodeData(todata).Key);
            LinkData(l).FromPort = XHelper.FromString<PortKey>(fromPortId);
            LinkData(l).ToPort = XHelper.FromString<PortKey>(toPortId);
            AddLink(l);
            return l;
        }

        internal override void Relink(object linkdata, bool from, object nodedata, string portId)
        {
            WriteProperty(linkdata, from ? LinkFromPath : LinkToPath, NodeData(nodedata).Key);
            if (from)
            {
                LinkData(linkdata).FromPort = XHelper.FromString<PortKey>(portId);
            }
            else
            {
                LinkData(linkdata).ToPort = XHelper.FromString<PortKey>(portId);
            }
        }

        internal override void RemoveNodeData(object nodedata)
        {
            DeleteNode(nodedata);
        }

        internal override void RemoveLinkData(object linkdata)
        {
            DeleteLink(linkdata);
        }

        private static GraphLinksModelNodeData<NodeKey> NodeData(object nodedata)
        {
            return (GraphLinksModelNodeData<NodeKey>)nodedata;
        }

        private static GraphLinksModelLinkData<NodeKey, PortKey> LinkData(object linkdata)
        {
            return (GraphLinksModelLinkData<NodeKey, PortKey>)linkdata;
        }

        private void InsertNode(object n, int index)
        {
            nodes.Insert(Math.Min(index, nodes.Count), n);
            nodesByKey[NodeData(n).Key] = n;
            ((INotifyPropertyChanged)n).PropertyChanged += OnDataPropertyChanged;
            Record(() => DeleteNode(n), () => InsertNode(n, index));
            RaiseChanged(ModelChange.NodeAdded, n);
        }

        private void DeleteNode(object n)
        {
            int index = nodes.IndexOf(n);
            if (index < 0)
            {
                return;
            }
            foreach (object l in GetLinks(n, true, true))
            {
                DeleteLink(l);
            }
            nodes.RemoveAt(index);
            nodesByKey.Remove(NodeData(n).Key);
            ((INotifyPropertyChanged)n).PropertyChanged -= OnDataPropertyChanged;
            Record(() => InsertNode(n, index), () => DeleteNode(n));
            RaiseChanged(ModelChange.NodeRemoved, n);
        }

        private void InsertLink(object l, int index)
        {
            links.Insert(Math.Min(index, links.Count), l);
            ((INotifyPropertyChanged)l).PropertyChanged += OnDataPropertyChanged;
            Record(() => DeleteLink(l), () => InsertLink(l, index));
            RaiseChanged(ModelChange.LinkAdded, l);
        }

        private void DeleteLink(object l)
        {
            int index = links.IndexOf(l);
            if (index < 0)
            {
                return;
            }
            links.RemoveAt(index);
            ((INotifyPropertyChanged)l).PropertyChanged -= OnDataPropertyChanged;
            Record(() => InsertLink(l, index), () => DeleteLink(l));
            RaiseChanged(ModelChange.LinkRemoved, l);
        }

        /// <summary>
        /// Records a data property change for undo, and tells the diagram when a link's ends move.
        /// </summary>
        private void OnDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ModelChangedEventArgs change = e as ModelChangedEventArgs;
            if (change != null)
            {
                Record(() => WriteProperty(sender, change.PropertyName, change.OldValue),
                       () => WriteProperty(sender, change.PropertyName, change.NewValue));
            }
            if (sender is LinkType)
            {
                RaiseChanged(ModelChange.LinkChanged, sender);
            }
            else if (change != null && change.PropertyName == "Key" && change.OldValue != null)
            {
                nodesByKey.Remove((NodeKey)change.OldValue);
                nodesByKey[NodeData(sender).Key] = sender;
            }
        }
    }
}
