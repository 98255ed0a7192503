// Stand-in for the diagram library's link data base class: the keys of the two nodes and the ids
// of their ports, with change notices and XML persistence.
using System.ComponentModel;
using System.Xml.Linq;

namespace Northwoods.GoXam.Model
{
    /// <summary>
    /// Base of the data objects a GraphLinksModel holds as links.
    /// </summary>
    public class GraphLinksModelLinkData<NodeKey, PortKey> : INotifyPropertyChanged
    {
        private NodeKey _From;
        private NodeKey _To;
        private PortKey _FromPort;
        private PortKey _ToPort;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Key of the node the link comes from.
        /// </summary>
        public NodeKey From
        {
            get { return _From; }
            set
            {
                NodeKey old = _From;
                if (!Equals(old, value))
                {
                    _From = value;
                    RaisePropertyChanged("From", old, value);
                }
            }
        }

        /// <summary>
        /// Key of the node the link goes to.
        /// </summary>
        public NodeKey To
        {
            get { return _To; }
            set
            {
                NodeKey old = _To;
                if (!Equals(old, value))
                {
                    _To = value;
                    RaisePropertyChanged("To", old, value);
                }
            }
        }

        /// <summary>
        /// Port id of the from end.
        /// </summary>
        public PortKey FromPort
        {
            get { return _FromPort; }
            set
            {
                PortKey old = _FromPort;
                if (!Equals(old, value))
                {
                    _FromPort = value;
                    RaisePropertyChanged("FromPort", old, value);
                }
            }
        }

        /// <summary>
        /// Port id of the to end.
        /// </summary>
        public PortKey ToPort
        {
            get { return _ToPort; }
            set
            {
                PortKey old = _ToPort;
                if (!Equals(old, value))
                {
                    _ToPort = value;
                    RaisePropertyChanged("ToPort", old, value);
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged with both values; the model records the change for undo.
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
        /// An element named n holding From, To, FromPort and ToPort.
        /// </summary>
        public virtual XElement MakeXElement(XName n)
        {
            XElement e = new XElement(n);
            e.Add(XHelper.Attribute("From", XHelper.ToText(From)));
            e.Add(XHelper.Attribute("To", XHelper.ToText(To)));
            e.Add(XHelper.Attribute("FromPort", XHelper.ToText(FromPort)));
            e.Add(XHelper.Attribute("ToPort", XHelper.ToText(ToPort)));
            return e;
        }

        /// <summary>
        /// Reads back what MakeXElement wrote.
        /// </summary>
        public virtual void LoadFromXElement(XElement e)
        {
            From = XHelper.FromString<NodeKey>(XHelper.Read("From", e));
            To = XHelper.FromString<NodeKey>(XHelper.Read("To", e));
            FromPort = XHelper.FromString<PortKey>(XHelper.Read("FromPort", e));
            ToPort = XHelper.FromString<PortKey>(XHelper.Read("ToPort", e));
        }
    }
}
