// Stand-in for the diagram library's node data base class: key, category, location and text with
// change notices that carry old and new values, saved to and loaded from XML.
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Xml.Linq;

namespace Northwoods.GoXam.Model
{
    /// <summary>
    /// Base of the data objects a GraphLinksModel holds as nodes.
    /// </summary>
    public class GraphLinksModelNodeData<NodeKey> : INotifyPropertyChanged
    {
        private NodeKey _Key;
        private string _Category;
        private Point _Location;
        private string _Text;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Unique within the model; the model gives a new key to a node added without one or with
        /// a key already in use.
        /// </summary>
        public NodeKey Key
        {
            get { return _Key; }
            set
            {
                NodeKey old = _Key;
                if (!Equals(old, value))
                {
                    _Key = value;
                    RaisePropertyChanged("Key", old, value);
                }
            }
        }

        public string Category
        {
            get { return _Category; }
            set
            {
                string old = _Category;
                if (old != value)
                {
                    _Category = value;
                    RaisePropertyChanged("Category", old, value);
                }
            }
        }

        /// <summary>
        /// Top-left corner of the node in model coordinates.
        /// </summary>
        public Point Location
        {
            get { return _Location; }
            set
            {
                Point old = _Location;
                if (old != value)
                {
                    _Location = value;
                    RaisePropertyChanged("Location", old, value);
                }
            }
        }

        public string Text
        {
            get { return _Text; }
            set
            {
                string old = _Text;
                if (old != value)
                {
                    _Text = value;
                    RaisePropertyChanged("Text", old, value);
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged with both values; the model records the change for undo unless
        /// it skips its undo manager.
        /// </summary>
        protected void RaisePropertyChanged(string pname, object oldval, object newval)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new ModelChangedEventArgs(pname, oldval, newval));
            }
        }

        /// <summary>
        /// An element named n holding Key, Category, Location and Text.
        /// </summary>
        public virtual XElement MakeXElement(XName n)
        {
            XElement e = new XElement(n);
            e.Add(XHelper.Attribute("Key", XHelper.ToText(Key)));
            e.Add(XHelper.Attribute("Category", Category));
            e.Add(XHelper.Attribute("Location", Location.ToString(CultureInfo.InvariantCulture)));
            e.Add(XHelper.Attribute("Text", Text));
            return e;
        }

        /// <summary>
        /// Reads back what MakeXElement wrote; a missing Location leaves the node at the origin.
        /// </summary>
        public virtual void LoadFromXElement(XElement e)
        {
            Key = XHelper.FromString<NodeKey>(XHelper.Read("Key", e));
            Category = XHelper.Read("Category", e);
            Location = Point.Parse(XHelper.Read("Location", e, "0,0"));
            Text = XHelper.Read("Text", e);
        }
    }
}
