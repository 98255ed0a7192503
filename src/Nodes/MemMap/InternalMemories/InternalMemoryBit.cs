/*
 * Binds a graph node to one bit cell of the shared internal memory map, so a value written to the
 * node's input lands in the cell and is read back on its output. The Address setter chooses the
 * cell and rebinds Memory. Memory's rename events keep NodeDescription equal to the cell's name. A
 * node built from a clone takes the clone's address and so shares its cell. WriteBit stores into
 * the cell, ReadBit pulls from it unless the node already ran this cycle, and both recolor the
 * port they touch; ExitNode frees the cell only for the last node of this type on it.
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
	public class InternalMemoryBit : BaseNodeData, IMemoryMap
	{
        private static readonly ILog log = LogManager.GetLogger(typeof(InternalMemoryBit));


        private bool _OutputValue;
        public bool OutputValue
        {
            get { return _OutputValue; }
            set
            {
                // Change notifications fire only when the bit really flips, so rewriting the same
                // value each cycle raises nothing.
                if (value == _OutputValue) return;
                bool oldVal = _OutputValue;
                _OutputValue = value;
                RaisePropertyChanged("OutputValue", oldVal, value);
            }
        }

        private MemoryBit _Memory;

        public MemoryBit Memory
        {
            get { return _Memory; }
            set
            {
                MemoryBit oldVal = _Memory;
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
        /// Starts at -2 rather than -1, so the first assignment, whose old value is -2, still goes
        /// through the release test below; -1 as a new value means the map picks the cell.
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
                    // An old address of -1 skips the release step. Otherwise the old cell is reset
                    // and unnamed, but only when this node is the sole one of its type on it and
                    // the address is reserved for this node type.
                    if (oldVal != -1)
                    {
                        if (Utils.IsUniqueMemMapNode<InternalMemoryBit>(_receiver, this))
                        {
                            if (Utils.IsMemoryAddressReservedForControlIO(MemoryType.Internal, NodeType, _Address))
                            {
                                //Reset memory to default value
                                Memory = MemoryMap.Instance.GetBit(oldVal, MemoryType.Internal);
                                Memory.Value = defaultPortValueBool;
                                Memory.Name = null;
                            }
                        }
                    }

                    // -1 calls the overload without an address, leaving the choice of cell to the
                    // map.
                    if (value == -1)
                    {
                        Memory = MemoryMap.Instance.GetBit(MemoryType.Internal);
                    }
                    else
                    {
                        Memory = MemoryMap.Instance.GetBit(value, MemoryType.Internal);
                    }

                    _Address = Memory.Address;
                    NodeDescription = Memory.Name;
                    // An unnamed cell gets its address recorded as reserved for this node type; a
                    // named cell just lends its name to NodeDescription.
                    if (NodeDescription == string.Empty)
                    {
                        Utils.AddMemoryAddressReservedForControlIO(MemoryType.Internal, NodeType, _Address);
                    }

                    // Raised with the stored address, which replaces -1 when the map chose it.
                    RaisePropertyChanged("Address", oldVal, _Address);
                }
            }
        }

        /// <summary>
        /// Sockets are added first, giving input and output index 0 as used by
        /// UpdateOutputsAndMemoriesNodes. A clone passes its address, so both nodes bind the same
        /// cell and read each other's writes; without one the map picks a cell.
        /// </summary>
        public InternalMemoryBit(ControlIO receiver, InternalMemoryBit clone)
            : base(receiver)
        {
            NodeType = "InternalMemoryBit";

            AddInputSocket(new InternalSocketBitIn());
            AddOutputSocket(new InternalSocketBitOut());

            if (clone != null)
            {
                Address = clone._Address;
            }
            else
            {
                Address = -1;
            }

            Memory = MemoryMap.Instance.GetBit(Address, MemoryType.Internal);

            NodeDescription = Memory.Name;
        }

        /// <summary>
        /// Process Node
        /// </summary>
        public override void WriteBit(bool value, int indexTo)
        {
            try
            {
                // The value reaches OutputValue and the cell before the port lookup, so an indexTo
                // outside InputPorts still stores it and the lookup's exception is only logged.
                hasInputs = true;
                OutputValue = value;
                Memory.Value = value;

                InternalSocket port = InputPorts[indexTo];
                // True shows the ON color; false falls back to the connected color when linked and
                // the default color when not.
                if (value == true)
                {
                    port.Color = GlobalVariables.NodeDigitalPortONColor;
                }
                else
                {
                    port.Color = port.IsLinked ? GlobalVariables.NodeConnectedPortColor : GlobalVariables.NodeDefaultPortColor;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
        }

        public override bool ReadBit(int indexFrom)
        {
            // After this node ran in the current cycle the written value stands; otherwise the
            // cell is read, picking up writes by other nodes bound to it.
            if (!executedInCurrentProcessingCycle)
            {
                OutputValue = Memory.Value;
            }


            InternalSocket port = OutputPorts[indexFrom];
            if (OutputValue == true)
            {
                port.Color = GlobalVariables.NodeDigitalPortONColor;
            }
            else
            {
                port.Color = port.IsLinked ? GlobalVariables.NodeConnectedPortColor : GlobalVariables.NodeDefaultPortColor;
            }

            return OutputValue;
        }

        /// <summary>
        /// ReadBit on output 0 is called for its side effects, refreshing OutputValue and that
        /// port's color; the returned bit is dropped.
        /// </summary>
        public override void UpdateOutputsAndMemoriesNodes()
        {
            ReadBit(0);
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
            // Only the last node on the cell resets it before release, so the others keep their
            // value.
            if (Utils.IsUniqueMemMapNode<InternalMemoryBit>(_receiver, this))
            {
                ResetNode();
                // Looked up by address, the cell the Memory property and its handler are bound to.
                MemoryBit memoryBit = MemoryMap.Instance.GetBit(_Address, MemoryType.Internal);
                memoryBit.PropertyChanged -= Memory_PropertyChanged;
                memoryBit.Name = null;
                MemoryMap.Instance.Update();
            }
            // Every node leaves the receiver's list, whether or not it was the last on the cell,
            // and only after the uniqueness test above.
            Utils.RemoveFromMemoryMapNodesList<InternalMemoryBit>(_receiver, this);
        }

        /// <summary>
        /// Reset Node
        /// </summary>
        public override void ResetNode()
        {
            // Only the cell returns to the default; OutputValue keeps its last value until the
            // next ReadBit refreshes it.
            Memory.Value = defaultPortValueBool;
        }

        /// <summary>
        /// Convert NODE to XML
        /// </summary>
        public override XElement MakeXElement(XName n)
        {
            XElement xElement = base.MakeXElement(n);

            // persists properties that have only primitive values as XML attributes:
            xElement.Add(XHelper.Attribute("NodeType", NodeType, ""));

            // The saved address is the one read back from the cell, so a node placed with -1 saves
            // the address the map picked.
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

            // Goes through the setter, so loading can release the node's earlier cell; NodeType is
            // read first so the setter's reservation calls use the loaded type.
            this.Address = Convert.ToInt32(XHelper.Read("MemMapAddress", e, ""));
            NodeName = XHelper.Read("NodeName", e, "");
            NodeDescription = XHelper.Read("NodeDescription", e, "");

            Memory = MemoryMap.Instance.GetBit(Address, MemoryType.Internal);
            // An unnamed cell takes the saved description and its address is reserved; a named
            // cell replaces the saved description, so the cell's name wins.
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
