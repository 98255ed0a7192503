/*
 * Binds a graph node to one TimeSpan cell of the shared internal memory map, carrying spans across
 * the node's double-valued sockets as tick counts. The Address setter resolves the cell and
 * rebinds Memory, whose rename events update NodeDescription. Clones share the clone's cell.
 * WriteDouble turns the incoming double into ticks and stores the span, and ReadDouble returns the
 * cell's ticks unless the node already ran this cycle. UpdateOutputsAndMemoriesNodes refreshes the
 * value and formats NodeValue for display, and ExitNode frees the cell only for the last node of
 * this type on it.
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
	public class InternalMemoryTimeSpan : BaseNodeData, IMemoryMap
	{
        private static readonly ILog log = LogManager.GetLogger(typeof(InternalMemoryTimeSpan));

        private TimeSpan _OutputValue;
        public TimeSpan OutputValue
        {
            get { return _OutputValue; }
            set
            {
                // TimeSpan equality compares ticks, so only a change of at least one tick raises a
                // notification.
                if (value == _OutputValue) return;
                TimeSpan oldVal = _OutputValue;
                _OutputValue = value;
                RaisePropertyChanged("OutputValue", oldVal, value);
            }
        }

        private MemoryTimeSpan _Memory;

        public MemoryTimeSpan Memory
        {
            get { return _Memory; }
            set
            {
                MemoryTimeSpan oldVal = _Memory;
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
        /// The initial -2 is not -1, so the first assignment still passes through the release test.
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
                    // The old cell is reset to the default span and unnamed only when this node
                    // alone holds it and the address is reserved for this node type.
                    if (oldVal != -1)
                    {
                        if (Utils.IsUniqueMemMapNode<InternalMemoryTimeSpan>(_receiver, this))
                        {
                            if (Utils.IsMemoryAddressReservedForControlIO(MemoryType.Internal, NodeType, _Address))
                            {
                                //Reset memory to default value
                                Memory = MemoryMap.Instance.GetTimeSpan(oldVal, MemoryType.Internal);
                                Memory.Value = defaultPortValueTimeSpan;
                                Memory.Name = null;
                            }
                        }
                    }

                    // -1 lets the map pick the cell; other values fetch the cell at that address.
                    if (value == -1)
                    {
                        Memory = MemoryMap.Instance.GetTimeSpan(MemoryType.Internal);
                    }
                    else
                    {
                        Memory = MemoryMap.Instance.GetTimeSpan(value, MemoryType.Internal);
                    }

                    // Read back from the cell, so a -1 request leaves the map's real address here.
                    _Address = Memory.Address;
                    NodeDescription = Memory.Name;
                    // An unnamed cell gets its address reserved for this node type.
                    if (NodeDescription == string.Empty)
                    {
                        Utils.AddMemoryAddressReservedForControlIO(MemoryType.Internal, NodeType, _Address);
                    }

                    RaisePropertyChanged("Address", oldVal, _Address);
                }
            }
        }

        /// <summary>
        /// Display text for the span, set only by UpdateOutputsAndMemoriesNodes and not by writes
        /// or reads.
        /// </summary>
        private string _NodeValue;
        public string NodeValue
        {
            get { return _NodeValue; }
            set
            {
                string oldVal = _NodeValue;
                if (oldVal != value)
                {
                    _NodeValue = value;
                    RaisePropertyChanged("NodeValue", oldVal, value);
                }
            }
        }

        public InternalMemoryTimeSpan(ControlIO receiver, InternalMemoryTimeSpan clone) : base(receiver)
        {
            NodeType = "InternalMemoryTimeSpan";

            AddInputSocket(new InternalSocketTimeSpanIn());
            AddOutputSocket(new InternalSocketTimeSpanOut());

            // A clone's address binds the new node to the same cell; otherwise the map chooses
            // one.
            if (clone != null)
            {
                Address = clone._Address;
            }
            else
            {
                Address = -1;
            }

            Memory = MemoryMap.Instance.GetTimeSpan(Address, MemoryType.Internal);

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
                // The double is read as ticks and taken whole, so a value of one day plus one hour
                // stores 1.01:00:00 and negative ticks store a negative span.
                OutputValue = new TimeSpan((long)value);
                // The cast truncates toward zero, so 1.9 ticks stores 1 tick and -1.9 stores -1;
                // cell and OutputValue get the same span.
                Memory.Value = OutputValue;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
        }

        public override double ReadDouble(int indexFrom)
        {
            // Without a run this cycle, the cell's span is taken, including writes by other nodes
            // bound to it.
            if (!executedInCurrentProcessingCycle)
            {
                OutputValue = Memory.Value;
            }

            // Ticks come back as a double, exact up to 2^53 ticks, about 10,425 days; longer spans
            // lose their lowest ticks.
            return OutputValue.Ticks;
        }

        public override void UpdateOutputsAndMemoriesNodes()
        {
            ReadDouble(0);

            // For a negative span the remainder is negative too, so subtracting it moves toward
            // zero: -00:00:01.5 becomes -00:00:01.
            TimeSpan popUpValue = OutputValue;

            // The fraction of a second is dropped before the "c" format, e.g. 13:05:09.5 shows as
            // 13:05:09 and a span of a day or more keeps its days, as 1.13:05:09.
            NodeValue = new TimeSpan(popUpValue.Ticks - popUpValue.Ticks % TimeSpan.TicksPerSecond).ToString("c");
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
            if (Utils.IsUniqueMemMapNode<InternalMemoryTimeSpan>(_receiver, this))
            {
                ResetNode();
                MemoryTimeSpan memoryTimeSpan = MemoryMap.Instance.GetTimeSpan(_Address, MemoryType.Internal);
                memoryTimeSpan.PropertyChanged -= Memory_PropertyChanged;
                memoryTimeSpan.Name = null;
                MemoryMap.Instance.Update();
            }
            // Every node is removed from the receiver's list, after the uniqueness test has run.
            Utils.RemoveFromMemoryMapNodesList<InternalMemoryTimeSpan>(_receiver, this);
        }

        /// <summary>
        /// Reset Node
        /// </summary>
        public override void ResetNode()
        {
            // OutputValue and NodeValue keep their old contents until the next refresh.
            Memory.Value = defaultPortValueTimeSpan;
        }

        /// <summary>
        /// Convert NODE to XML
        /// </summary>
        public override XElement MakeXElement(XName n)
        {
            XElement xElement = base.MakeXElement(n);

            // persists properties that have only primitive values as XML attributes:
            xElement.Add(XHelper.Attribute("NodeType", NodeType, ""));

            // The address written is the cell's resolved one, so a node placed with -1 reloads
            // onto the same cell.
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

            // The setter may release the node's current cell; NodeType, read above, is what its
            // reservation checks use.
            this.Address = Convert.ToInt32(XHelper.Read("MemMapAddress", e, ""));
            NodeName = XHelper.Read("NodeName", e, "");
            NodeDescription = XHelper.Read("NodeDescription", e, "");

            Memory = MemoryMap.Instance.GetTimeSpan(Address, MemoryType.Internal);
            // A cell with no name takes the saved description and is reserved; a named cell's name
            // replaces the saved description.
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
