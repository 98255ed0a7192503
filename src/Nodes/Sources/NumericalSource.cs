/*
 * Supplies a user-set constant number to the diagram as a node with one numeric output. The Value
 * setter clamps every write to MinValue..MaxValue, marks the diagram unsaved and raises a change
 * notice only when the clamped result differs from the stored value. ReadDouble hands that value
 * to linked nodes. MakeXElement writes the limits and value as round-trip text, and
 * LoadFromXElement reads them back through ReadNumber, with the limits first.
 */
namespace RG.ControlIO.Nodes.Sources
{
    using Northwoods.GoXam.Model;
    using RG.ControlIO.CommonClasses;
    using RG.ControlIO.Nodes.Plugins;
    using System;
    using System.Globalization;
    using System.Xml.Linq;

    /// <summary>
    /// A constant number set by the user, kept between MinValue and MaxValue, on one numeric
    /// output.
    /// </summary>
    public class NumericalSource : BaseNodeData
    {
        /// <summary>
        /// The limits are plain properties: changing them does not clamp a Value already stored,
        /// only the next write to Value.
        /// </summary>
        public double MinValue { get; set; } = 0;
        public double MaxValue { get; set; } = GlobalConstants.NumericaSourceDefaultMaxValue;

        private double _Value;
        /// <summary>
        /// A value outside MinValue..MaxValue is set to the nearer limit.
        /// </summary>
        public double Value
        {
            get { return _Value; }
            set
            {
                double old = _Value;
                // With MinValue 0 and MaxValue 10, setting 15 stores 10 and setting -3 stores 0.
                // If MinValue exceeds MaxValue, MaxValue wins: with Min 5, Max 2 and input 3,
                // Max(3,5) is 5 and Min(5,2) is 2.
                double limited = Math.Min(Math.Max(value, MinValue), MaxValue);
                // The comparison uses the clamped value, so setting 15 when 10 is already stored
                // changes nothing.
                if (old != limited)
                {
                    _Value = limited;
                    ControlIO.Instance.globalBindingProperties.IsDiagramCurrentlySaved = false;
                    RaisePropertyChanged("Value", old, limited);
                }
            }
        }

        public NumericalSource(ControlIO receiver) : this(receiver, null)
        {
        }

        public NumericalSource(ControlIO receiver, NumericalSource clone) : base(receiver)
        {
            this.NodeType = "NumericalSource";
            base.AddOutputSocket(new InternalSocketDoubleOut());

            if (clone != null)
            {
                // The limits are copied before the value, so the clone's value is clamped against
                // the copied limits rather than the defaults.
                this.MinValue = clone.MinValue;
                this.MaxValue = clone.MaxValue;
                this.Value = clone.Value;
            }
        }

        public override double ReadDouble(int indexFrom)
        {
            // indexFrom is ignored because the node has a single output.
            return this.Value;
        }

        public override XElement MakeXElement(XName n)
        {
            XElement xe = base.MakeXElement(n);

            xe.Add(XHelper.Attribute("NodeType", this.NodeType, ""));
            xe.Add(XHelper.Attribute("NodeName", this.NodeName, ""));
            xe.Add(XHelper.Attribute("NodeDescription", this.NodeDescription, ""));

            // The "R" format gives text that double.Parse turns back into the same double, so
            // values survive a save and load unchanged.
            xe.Add(XHelper.Attribute("MinValue", this.MinValue.ToString("R", CultureInfo.InvariantCulture), ""));
            xe.Add(XHelper.Attribute("MaxValue", this.MaxValue.ToString("R", CultureInfo.InvariantCulture), ""));
            xe.Add(XHelper.Attribute("Value", this.Value.ToString("R", CultureInfo.InvariantCulture), ""));

            return xe;
        }

        public override void LoadFromXElement(XElement e)
        {
            // The base attributes are read first, then this node's own.
            base.LoadFromXElement(e);

            this.NodeType = XHelper.Read("NodeType", e, "");
            this.NodeName = XHelper.Read("NodeName", e, "");
            this.NodeDescription = XHelper.Read("NodeDescription", e, "");

            // A missing attribute keeps the constructor's value. The limits are read before the
            // value, so the value is kept within the saved limits.
            this.MinValue = ReadNumber("MinValue", e, this.MinValue);
            this.MaxValue = ReadNumber("MaxValue", e, this.MaxValue);
            this.Value = ReadNumber("Value", e, this.Value);
        }

        private static double ReadNumber(string name, XElement e, double defaultValue)
        {
            // The default goes through the same "R" text round trip, so a missing attribute
            // returns exactly defaultValue. An attribute that is present but not a number makes
            // double.Parse throw FormatException.
            return double.Parse(XHelper.Read(name, e, defaultValue.ToString("R", CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
        }
    }
}
