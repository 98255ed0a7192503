/*
 * Supplies a constant DateTime to the diagram as a node with one DateTime output. The Value setter
 * is the single path for changes, so the constructor's clone copy and loading both mark the
 * diagram unsaved and raise a change notice when the value really changes. ReadDouble gives linked
 * nodes the value as its tick count, and MakeXElement and LoadFromXElement save and restore it as
 * an invariant-culture ticks string.
 */
namespace RG.ControlIO.Nodes.Sources
{
    using Northwoods.GoXam.Model;
    using RG.ControlIO.Nodes.Plugins;
    using System;
    using System.Globalization;
    using System.Xml.Linq;

    /// <summary>
    /// A constant date and time set by the user, on one output that carries it as ticks.
    /// </summary>
    public class DatetimeSource : BaseNodeData
    {
        /// <summary>
        /// DateTime.Today is the current local date at midnight, so a new node starts at 00:00 of
        /// the day it was made.
        /// </summary>
        private DateTime _Value = DateTime.Today;
        public DateTime Value
        {
            get { return _Value; }
            set
            {
                DateTime old = _Value;
                // An equal value returns early, so it neither clears the saved flag nor raises a
                // change notice.
                if (old != value)
                {
                    _Value = value;
                    ControlIO.Instance.globalBindingProperties.IsDiagramCurrentlySaved = false;
                    RaisePropertyChanged("Value", old, value);
                }
            }
        }

        public DatetimeSource(ControlIO receiver) : this(receiver, null)
        {
        }

        public DatetimeSource(ControlIO receiver, DatetimeSource clone) : base(receiver)
        {
            this.NodeType = "DatetimeSource";
            base.AddOutputSocket(new InternalSocketDateTimeOut());

            if (clone != null)
            {
                this.Value = clone.Value;
            }
        }

        /// <summary>
        /// The value as ticks, the form DateTime ports use on links.
        /// </summary>
        public override double ReadDouble(int indexFrom)
        {
            // indexFrom is ignored because the node has a single output; for example,
            // DateTime.MinValue gives 0.
            return this.Value.Ticks;
        }

        public override XElement MakeXElement(XName n)
        {
            XElement xe = base.MakeXElement(n);

            xe.Add(XHelper.Attribute("NodeType", this.NodeType, ""));
            xe.Add(XHelper.Attribute("NodeName", this.NodeName, ""));
            xe.Add(XHelper.Attribute("NodeDescription", this.NodeDescription, ""));

            xe.Add(XHelper.Attribute("Value", this.Value.Ticks.ToString(CultureInfo.InvariantCulture), ""));

            return xe;
        }

        public override void LoadFromXElement(XElement e)
        {
            // The base attributes are read first, then this node's own.
            base.LoadFromXElement(e);

            this.NodeType = XHelper.Read("NodeType", e, "");
            this.NodeName = XHelper.Read("NodeName", e, "");
            this.NodeDescription = XHelper.Read("NodeDescription", e, "");

            // The value is saved as ticks; a missing attribute keeps the constructor's value.
            this.Value = new DateTime(long.Parse(XHelper.Read("Value", e, this.Value.Ticks.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture));
        }
    }
}
