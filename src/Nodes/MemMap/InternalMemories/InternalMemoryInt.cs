/*
 * Binds a graph node to one integer cell of the shared internal memory map, moving values between
 * the node's sockets and that cell. The Address setter resolves the cell, releasing the previous
 * one when this node alone held a reserved address. It rebinds Memory, whose rename events feed
 * NodeDescription. WriteDouble rounds the incoming double to an int and stores it, and ReadDouble
 * returns the cell's value unless the node already ran this cycle. Clones share a cell, and
 * ExitNode releases the cell only when the last node of this type on it exits.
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
	public class InternalMemoryInt : BaseNodeData, IMemoryMap
	{
        private static readonly ILog log = LogManager.GetLogger(typeof(InternalMemoryInt));

        private int _OutputValue;
        public int OutputValue
        {
            get { return _OutputValue; }
            set
            {
                // Integer equality is exact, so only a real change raises a notification.
                if (value == _OutputValue) return;
                int oldVal = _OutputValue;
                _OutputValue = value;
                RaisePropertyChanged("OutputValue", oldVal, value);
            }
        }

        private MemoryInt _Memory;
        public MemoryInt Memory
        {
            get { return _Memory; }
            set
            {
                MemoryInt oldVal = _Memory;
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
        /// -2 marks a node with no address yet; because it is not -1, the first assignment still
        /// runs the release test.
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
                    // The release step resets the old cell to the default int and clears its name,
                    // provided this node is the only one of its type there and the address is
                    // reserved for this node type.
                    if (oldVal != -1)
                    {
                        if (Utils.IsUniqueMemMapNode<InternalMemoryInt>(_receiver, this))
                        {
                            if (Utils.IsMemoryAddressReservedForControlIO(MemoryType.Internal, NodeType, _Address))
                            {
                                //Reset memory to default value
                                Memory = MemoryMap.Instance.GetInt(oldVal, MemoryType.Internal);
                                Memory.Value = defaultPortValueInt;
                                Memory.Name = null;
                            }
                        }
                    }

                    // -1 leaves the choice of cell to the map; any other value fetches that exact
                    // address.
                    if (value == -1)
                    {
                        Memory = MemoryMap.Instance.GetInt(MemoryType.Internal);
                    }
                    else
                    {
                        Memory = MemoryMap.Instance.GetInt(value, MemoryType.Internal);
                    }

                    // _Address follows the cell, so after -1 it holds the map's chosen address.
                    _Address = Memory.Address;
                    NodeDescription = Memory.Name;
                    // A cell without a name has its address reserved for this node type.
                    if (NodeDescription == string.Empty)
                    {
                        Utils.AddMemoryAddressReservedForControlIO(MemoryType.Internal, NodeType, _Address);
                    }

                    RaisePropertyChanged("Address", oldVal, _Address);
                }
            }
        }

        public InternalMemoryInt(ControlIO receiver, InternalMemoryInt clone)
            : base(receiver)
        {
            NodeType = "InternalMemoryInt";

            this.AddInputSocket(new InternalSocketIntIn());
            this.AddOutputSocket(new InternalSocketIntOut());

            // Copying the clone's address puts both nodes on one cell, so a write through either
            // is seen by both.
            if (clone != null)
            {
                this.Address = clone._Address;
            }
            else
            {
                this.Address = -1;
            }

            Memory = MemoryMap.Instance.GetInt(this.Address, MemoryType.Internal);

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
                // Convert.ToInt32 rounds half to even: 2.5 gives 2, 3.5 gives 4, -1.5 gives -2. A
                // value outside the int range throws OverflowException, which the catch logs,
                // leaving OutputValue and the cell unchanged.
                OutputValue = Convert.ToInt32(value);
                Memory.Value = OutputValue;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
        }

        public override double ReadDouble(int indexFrom)
        {
            // Unless the node ran this cycle, the cell's current value is taken, so writes by
            // other nodes on the cell show up.
            if (!executedInCurrentProcessingCycle)
            {
                OutputValue = Memory.Value;
            }

            // The int widens to double exactly, so 7 reads back as 7.0.
            return OutputValue;
        }

        public override void UpdateOutputsAndMemoriesNodes()
        {
            // Called for the refresh of OutputValue; the returned number is unused.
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
            if (Utils.IsUniqueMemMapNode<InternalMemoryInt>(_receiver, this))
            {
                ResetNode();
                MemoryInt memoryInt = MemoryMap.Instance.GetInt(_Address, MemoryType.Internal);
                memoryInt.PropertyChanged -= Memory_PropertyChanged;
                memoryInt.Name = null;
                MemoryMap.Instance.Update();
            }
            // Each node is removed from the receiver's list, last on the cell or not.
            Utils.RemoveFromMemoryMapNodesList<InternalMemoryInt>(_receiver, this);
        }

        /// <summary>
        /// Reset Node
        /// </summary>
        public override void ResetNode()
        {
            // Resets just the cell; OutputValue catches up on the next ReadDouble.
            Memory.Value = defaultPortValueInt;
        }

        /// <summary>
        /// Convert NODE to XML
        /// </summary>
        public override XElement MakeXElement(XName n)
        {
            XElement xElement = base.MakeXElement(n);

            // persists properties that have only primitive values as XML attributes:
            xElement.Add(XHelper.Attribute("NodeType", NodeType, ""));

            // The resolved address is written, never the -1 request that may have produced it.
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

            // Assigning through the setter can release the node's prior cell; NodeType has been
            // read already for the setter's reservation calls.
            this.Address = Convert.ToInt32(XHelper.Read("MemMapAddress", e, ""));
            NodeName = XHelper.Read("NodeName", e, "");
            NodeDescription = XHelper.Read("NodeDescription", e, "");

            Memory = MemoryMap.Instance.GetInt(Address, MemoryType.Internal);
            // An unnamed cell adopts the saved description and is reserved; a named cell keeps its
            // name and overrides the saved description.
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
