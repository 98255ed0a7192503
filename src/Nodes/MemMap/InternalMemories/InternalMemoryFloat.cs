/*
 * Binds a graph node to one float cell of the shared internal memory map, passing values between
 * the node's sockets and that cell. Setting Address resolves the cell, possibly releasing the old
 * one, and rebinds Memory, whose rename events update NodeDescription. Nodes made from a clone
 * share the clone's cell. WriteDouble narrows the incoming double to float and stores it, while
 * ReadDouble returns the cell's value unless the node already ran this cycle. ExitNode resets and
 * unnames the cell only when no other node of this type remains on it.
 */
using log4net;
using System;
using System.ComponentModel;
using System.Xml.Linq;
using Northwoods.GoXam.Model;
using RG.ControlIO.Interfaces;
using RG.ControlIO.Nodes.Plugins;

using RG.ControlIO.CommonClasses;
using RG.ControlIO.Global;

using ControlIO.Engine;

namespace RG.ControlIO.Nodes.MemMap.InternalMemories
{
	public class InternalMemoryFloat : BaseNodeData, IMemoryMap
	{
        private static readonly ILog log = LogManager.GetLogger(typeof(InternalMemoryFloat));

        private float _OutputValue;
        public float OutputValue
        {
            get { return _OutputValue; }
            set
            {
                // A NaN never equals itself, so assigning NaN passes this test and raises a change
                // every time.
                if (value == _OutputValue) return;
                float oldVal = _OutputValue;
                _OutputValue = value;
                RaisePropertyChanged("OutputValue", oldVal, value);
            }
        }

        private MemoryFloat _Memory;
        public MemoryFloat Memory
        {
            get { return _Memory; }
            set
            {
                MemoryFloat oldVal = _Memory;
                if (oldVal != value)
                {
                    _Memory = value;
                    // The rename handler follows the bound cell.
                    if (oldVal != null) oldVal.PropertyChanged -= Memory_PropertyChanged;
                    value.PropertyChanged += Memory_PropertyChanged;
                    RaisePropertyChanged("Memory", oldVal, value);
                }
            }
        }

        /// <summary>
        /// The initial -2 differs from -1, so the first assignment still reaches the release test;
        /// a new value of -1 lets the map choose the cell.
        /// </summary>
        private int _Address = -2;
        public int Address
        {
            get { return _Address; }
            set
            {
                int oldVal = _Address;
                if (oldVal != value)
                {
                    // Releasing resets the old cell to the default float and clears its name, only
                    // when this node alone holds it and the address is reserved for this node
                    // type.
                    if (oldVal != -1)
                    {
                        if (Utils.IsUniqueMemMapNode<InternalMemoryFloat>(_receiver, this))
                        {
                            if (Utils.IsMemoryAddressReservedForControlIO(MemoryType.Internal, NodeType, _Address))
                            {
                                //Reset memory to default value
                                Memory = MemoryMap.Instance.GetFloat(oldVal, MemoryType.Internal);
                                Memory.Value = defaultPortValueFloat;
                                Memory.Name = null;
                            }
                        }
                    }

                    if (value == -1)
                    {
                        Memory = MemoryMap.Instance.GetFloat(MemoryType.Internal);
                    }
                    else
                    {
                        Memory = MemoryMap.Instance.GetFloat(value, MemoryType.Internal);
                    }

                    // The address is taken back from the cell, so a request for -1 ends with the
                    // address the map actually assigned.
                    _Address = Memory.Address;
                    NodeDescription = Memory.Name;
                    // An empty cell name leads to reserving the address for this node type.
                    if (NodeDescription == string.Empty)
                    {
                        Utils.AddMemoryAddressReservedForControlIO(MemoryType.Internal, NodeType, _Address);
                    }

                    RaisePropertyChanged("Address", oldVal, _Address);
                }
            }
        }

        public InternalMemoryFloat(ControlIO receiver, InternalMemoryFloat clone)
            : base(receiver)
        {
            NodeType = "InternalMemoryFloat";

            AddInputSocket(new InternalSocketFloatIn());
            AddOutputSocket(new InternalSocketFloatOut());

            // Cloning copies the address, binding both nodes to one cell; a fresh node asks the
            // map for one.
            if (clone != null)
            {
                Address = clone._Address;
            }
            else
            {
                Address = -1;
            }

            Memory = MemoryMap.Instance.GetFloat(Address, MemoryType.Internal);

            NodeDescription = Memory.Name;
        }

        /// <summary>
        /// Process Node
        /// </summary>
        public override void WriteDouble(double value, int indexTo)
        {
            try
            {
                hasInputs = true;
                // Convert.ToSingle rounds to the nearest float, e.g. 0.1 becomes 0.100000001490116
                // when read back, and magnitudes beyond float range become infinity rather than
                // throwing.
                OutputValue = Convert.ToSingle(value);
                // The cell receives the rounded float, so cell and OutputValue agree.
                Memory.Value = OutputValue;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
        }

        public override double ReadDouble(int indexFrom)
        {
            // If the node has not run this cycle, the cell's value replaces OutputValue, including
            // writes from other nodes on the same cell.
            if (!executedInCurrentProcessingCycle)
            {
                OutputValue = Memory.Value;
            }

            // The float widens to double exactly; no further rounding happens here.
            return OutputValue;
        }

        public override void UpdateOutputsAndMemoriesNodes()
        {
            // Only the refresh of OutputValue matters here; the returned value is discarded.
            ReadDouble(0);
        }

        private void Memory_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                NodeDescription = Memory.Name;
            }
        }

        /// <summary>
        /// Exit Node
        /// </summary>
        public override void ExitNode(bool isApplicationExit = false)
        {
            // Only the last node on the cell resets it, so the others keep their value.
            if (Utils.IsUniqueMemMapNode<InternalMemoryFloat>(_receiver, this))
            {
                ResetNode();
                MemoryFloat memoryFloat = MemoryMap.Instance.GetFloat(_Address, MemoryType.Internal);
                memoryFloat.PropertyChanged -= Memory_PropertyChanged;
                memoryFloat.Name = null;
                MemoryMap.Instance.Update();
            }
            // Removal from the receiver's list happens for every node, after the uniqueness test.
            Utils.RemoveFromMemoryMapNodesList<InternalMemoryFloat>(_receiver, this);
        }

        /// <summary>
        /// Reset Node
        /// </summary>
        public override void ResetNode()
        {
            // OutputValue is left alone; the next ReadDouble brings it in line with the reset
            // cell.
            Memory.Value = defaultPortValueFloat;
        }

        /// <summary>
        /// Convert NODE to XML
        /// </summary>
        public override XElement MakeXElement(XName n)
        {
            XElement xElement = base.MakeXElement(n);

            // persists properties that have only primitive values as XML attributes:
            xElement.Add(XHelper.Attribute("NodeType", NodeType, ""));

            // Saves the cell's resolved address, so a node placed with -1 reloads onto the same
            // cell.
            xElement.Add(XHelper.Attribute("MemMapAddress", this.Address.ToString(), ""));
            xElement.Add(XHelper.Attribute("NodeName", NodeName, ""));
            xElement.Add(XHelper.Attribute("NodeDescription", NodeDescription.ToString(), ""));

            return xElement;
        }

        /// <summary>
        /// Load NODE from XML
        /// </summary>
        public override void LoadFromXElement(XElement e)
        {
            base.LoadFromXElement(e);

            // reads the pertinent attributes:
            NodeType = XHelper.Read("NodeType", e, "");

            // The setter may release the node's current cell before binding the loaded address;
            // NodeType is already loaded for its reservation checks.
            this.Address = Convert.ToInt32(XHelper.Read("MemMapAddress", e, ""));
            NodeName = XHelper.Read("NodeName", e, "");
            NodeDescription = XHelper.Read("NodeDescription", e, "");

            Memory = MemoryMap.Instance.GetFloat(Address, MemoryType.Internal);
            // The saved description names the cell only if the cell is unnamed; otherwise the
            // cell's existing name overwrites it.
            if (Memory.Name == string.Empty)
            {
                Memory.Name = NodeDescription;
                Utils.AddMemoryAddressReservedForControlIO(MemoryType.Internal, NodeType, _Address);
            }
            else
            {
                NodeDescription = Memory.Name;
            }
        }
	}
}
