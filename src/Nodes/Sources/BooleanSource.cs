/*
 * A diagram node holds one on/off value and exposes it through a single bit output socket.
 * Changing the value recolors that socket through ReadBit(0), marks the diagram unsaved and raises
 * a property change. The value is saved to and loaded from XML with the node's type, name and
 * description.
 */
namespace RG.ControlIO.Nodes.Sources
{
    using Northwoods.GoXam.Model;
    using RG.ControlIO.Global;
    using RG.ControlIO.Nodes.Plugins;
    using System;
    using System.Xml.Linq;

    public class BooleanSource : BaseNodeData
    {
        private bool initialValue = false;


        public bool ButtonChecked
        {
            get { return _ButtonChecked; }
            // The setter acts only on a real change. Its ReadBit call needs output socket 0 to
            // exist already.
            set
            {
                bool var_oldValue = _ButtonChecked;
                if (var_oldValue != value)
                {
                    _ButtonChecked = value;
                    ReadBit(0);
                    ControlIO.Instance.globalBindingProperties.IsDiagramCurrentlySaved = false;
                    base.RaisePropertyChanged("ButtonChecked", var_oldValue, value);
                }
            }
        }
        private bool _ButtonChecked;

        public BooleanSource(ControlIO receiver) : base(receiver)
        {
            this.NodeType = "BooleanSource";
            // This runs before the socket is added, which is harmless because a new node is
            // already false and the setter does nothing.
            this.ButtonChecked = this.initialValue;
            base.AddOutputSocket(new InternalSocketBitOut());
        }

        public BooleanSource(ControlIO receiver, BooleanSource clone) : base(receiver)
        {
            this.NodeType = "BooleanSource";
            // The socket is added before the value is copied, so copying a true value can recolor
            // it. A null clone falls back to false.
            base.AddOutputSocket(new InternalSocketBitOut());

            if (clone != null)
            {
                this.ButtonChecked = clone.ButtonChecked;
            }
            else
            {
                this.ButtonChecked = this.initialValue;
            }
        }

        public override bool ReadBit(int indexFrom)
        {
            InternalSocket s = base.OutputPorts[indexFrom];

            if (ButtonChecked)
            {
                s.Color = GlobalVariables.NodeDigitalPortONColor;
            }
            else
            {
                // When off, a linked socket shows the connected color and an unlinked one shows
                // the default color.
                s.Color = s.IsLinked ? GlobalVariables.NodeConnectedPortColor : GlobalVariables.NodeDefaultPortColor;
            }

            return this.ButtonChecked;
        }

        public override void ExitNode(bool isApplicationExit = false)
        {
        }

        public override void ResetNode()
        {
        }

        public override XElement MakeXElement(XName n)
        {
            XElement xe = base.MakeXElement(n);

            xe.Add(XHelper.Attribute("NodeType", this.NodeType, ""));
            xe.Add(XHelper.Attribute("NodeName", this.NodeName, ""));
            xe.Add(XHelper.Attribute("NodeDescription", this.NodeDescription, ""));

            xe.Add(XHelper.Attribute("ButtonChecked", this.ButtonChecked.ToString(), ""));

            return xe;
        }

        public override void LoadFromXElement(XElement e)
        {
            base.LoadFromXElement(e);

            this.NodeType = XHelper.Read("NodeType", e, "");
            this.NodeName = XHelper.Read("NodeName", e, "");
            this.NodeDescription = XHelper.Read("NodeDescription", e, "");

            // A missing or empty attribute keeps the current value. Otherwise Convert.ToBoolean
            // parses text such as "True", the form that MakeXElement writes.
            if (XHelper.Read("ButtonChecked", e, "") != null && XHelper.Read("ButtonChecked", e, "") != string.Empty)
            {
                this.ButtonChecked = System.Convert.ToBoolean(XHelper.Read("ButtonChecked", e, ""));
            }
        }
    }
}
