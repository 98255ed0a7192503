/*
 * Binds a graph node to one integer cell of the shared output memory map, taking a value on its
 * input socket and offering it on its output socket. WriteDouble rounds the incoming double to
 * int, caches it in OutputValue and stores it in the cell. ReadDouble returns the cached value if
 * the node ran this cycle, and otherwise reloads it from the cell first. Changing Address may
 * reset and unname the old cell, binds the requested cell or one chosen by the map for -1, and
 * reserves the address when the cell's name is empty. ExitNode undoes the binding, and the XML
 * methods save and restore the address and names.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Xml.Linq;
using Northwoods.GoXam;
using Northwoods.GoXam.Model;
using log4net;
using ControlIO.Engine;
using RG.ControlIO.CommonClasses;
using RG.ControlIO.Global;
using RG.ControlIO.Interfaces;
using RG.ControlIO.Nodes.Plugins;

namespace RG.ControlIO.Nodes.MemMap.Outputs
{
    public class OutputInt : BaseNodeData, IMemoryMap
    {
        // Logger instance obtained from log4net library.
        private static readonly ILog log = LogManager.GetLogger(typeof(OutputInt));

        /// <summary>
        /// The last value written or reloaded, which ReadDouble serves; an equal assignment returns
        /// early without a notice.
        /// </summary>
        public int OutputValue
        {
            get { return _OutputValue; }
            set
            {
                if (value == _OutputValue) return;
                var oldValue = _OutputValue;
                _OutputValue = value;
                RaisePropertyChanged("OutputValue", oldValue, value);
            }
        }
        private int _OutputValue = 0;

        /// <summary>
        /// Assigning a different cell detaches Memory_PropertyChanged from the previous one before
        /// attaching it to the new one, so only the bound cell's renames reach NodeDescription.
        /// Reassigning the same instance does nothing.
        /// </summary>
        public MemoryInt Memory
        {
            get { return _Memory; }
            set
            {
                var oldValue = _Memory;
                if (oldValue != value)
                {
                    _Memory = value;
                    // The rename handler follows the bound cell.
                    if (oldValue != null) oldValue.PropertyChanged -= Memory_PropertyChanged;
                    value.PropertyChanged += Memory_PropertyChanged;
                    RaisePropertyChanged("Memory", oldValue, value);
                }
            }
        }
        private MemoryInt _Memory;

        /// <summary>
        /// -1 asks the map for a cell, and _Address always ends up as the bound cell's address.
        /// Example: requesting -1 and receiving the cell at 3 stores 3, and the notice carries
        /// (old, 3).
        /// </summary>
        public int Address
        {
            get { return _Address; }
            set
            {
                var oldValue = _Address;
                if (oldValue != value)
                {
                    // Release Memory
                    if (oldValue != -1)
                    {
                        // The old cell is reset to defaultPortValueInt and unnamed only when
                        // IsUniqueMemMapNode holds and its address is reserved under this
                        // NodeType.
                        if (Utils.IsUniqueMemMapNode(_receiver, this))
                        {
                            if(Utils.IsMemoryAddressReservedForControlIO(MemoryType.Output, NodeType, _Address))
                            {
                                // Memory is pointed at the old cell so the reset writes land there
                                // before it is rebound below.
                                Memory = MemoryMap.Instance.GetInt(oldValue, MemoryType.Output);
                                Memory.Value = defaultPortValueInt;
                                Memory.Name = null;
                            }
                        }
                    }
                    //Connect to new Memory
                    if (value == -1)
                    {
                        // The overload without an address is used; the returned cell's Address
                        // replaces the -1.
                        Memory = MemoryMap.Instance.GetInt(MemoryType.Output);
                    }
                    else
                    {
                        Memory = MemoryMap.Instance.GetInt(value, MemoryType.Output);
                    }
                    _Address = Memory.Address;
                    NodeDescription = Memory.Name;
                    // An exactly empty name reserves the address. A named cell, or one whose name
                    // is null, is left unreserved.
                    if (NodeDescription == string.Empty)
                    {
                        Utils.AddMemoryAddressReservedForControlIO(MemoryType.Output, NodeType, _Address);
                    }
                    RaisePropertyChanged("Address", oldValue, _Address);
                }
            }
        }
        /// <summary>
        /// -2 differs from -1, so the constructor's initial -1 is never skipped by the equality
        /// check.
        /// </summary>
        private int _Address = -2;

        /// <summary>
        /// NodeType is assigned before Address because the setter's reservation checks read it. A
        /// clone binds the same address as its source, while a new node requests -1.
        /// </summary>
        public OutputInt(ControlIO receiver, OutputInt clone)
            : base(receiver)
        {
            NodeType = "OutputInt";
            
            AddInputSocket(new InternalSocketIntIn());
            
            AddOutputSocket(new InternalSocketIntOut());
            
            if(clone != null)
            {
                Address = clone._Address;
            }
            else
            {
                //Initialize to a free address
                Address = -1;
            }

            //Important: Update node description.
            Memory = MemoryMap.Instance.GetInt(Address, MemoryType.Output);
            NodeDescription = Memory.Name;
        }

        
        /// <summary>
        /// Convert.ToInt32 rounds to the nearest integer and sends halves to the even neighbour:
        /// 2.5 gives 2, 3.5 gives 4, and 2.6 gives 3. NaN, or a value outside int range such as
        /// 1e10, throws OverflowException. That exception is logged by message only, so OutputValue
        /// and the cell keep their previous values while hasInputs is already true. indexTo is not
        /// used.
        /// </summary>
        public override void WriteDouble(double value, int indexTo)
        {
            try
            {
                hasInputs = true;
                OutputValue = Convert.ToInt32(value);
                Memory.Value = OutputValue;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
        }

        /// <summary>
        /// When the node already ran this cycle, the value from WriteDouble is returned unchanged;
        /// otherwise OutputValue is first refreshed from the cell. The int widens to double
        /// exactly, and indexFrom is unused.
        /// </summary>
        public override double ReadDouble(int indexFrom)
        {
            // We read the data from the Memory Int because it can be written from other nodes (i.e ScriptNode), 
            // or from the input devices (EtherNet/IP, MODBUS, ADS and so on) in the next processing cycle for the OutputInt Node.
            if (!executedInCurrentProcessingCycle)
            {
                OutputValue = Memory.Value; 
            }
            return OutputValue;
        }


        // This method is for reading MemoryInt value and then display it on node output port.
        public override void UpdateOutputsAndMemoriesNodes()
        {
            // Called to refresh OutputValue from the cell; the returned value is discarded.
            ReadDouble(0);
        }

        
        /// <summary>
        /// Only Name changes are copied into NodeDescription.
        /// </summary>
        void Memory_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                NodeDescription = Memory.Name;
            }
        }

        public override void ExitNode(bool isApplicationExit = false)
        {
            // Value, name and reservation are released only by the last node on the address.
            if (Utils.IsUniqueMemMapNode(_receiver, this))
            {
                // Writes defaultPortValueInt to the currently bound Memory before the cell is
                // looked up again by _Address.
                ResetNode();
                var memoryInt = MemoryMap.Instance.GetInt(_Address, MemoryType.Output);
                // Only a reserved address gets the handler detached and the name cleared. The
                // value reset and MemoryMap.Instance.Update() run either way.
                if (Utils.IsMemoryAddressReservedForControlIO(MemoryType.Output, NodeType, _Address))
                {
                    memoryInt.PropertyChanged -= Memory_PropertyChanged;
                    memoryInt.Name = null;
                }
                memoryInt.Value = defaultPortValueInt;
                MemoryMap.Instance.Update();
            }
            // The node leaves the list even when IsUniqueMemMapNode was false and the cell was
            // left as it was.
            Utils.RemoveFromMemoryMapNodesList(_receiver, this);  //All of this is for making sure it doesn't have problems when deleted and then undone.
            
        }

        /// <summary>
        /// Resets only the cell; OutputValue keeps its last value until a later reload.
        /// </summary>
        public override void ResetNode()
        {
            Memory.Value = defaultPortValueInt;
        }

        /// <summary>
        /// Saves the resolved Address, so a node created with -1 stores the cell the map assigned.
        /// </summary>
        public override XElement MakeXElement(XName n)
        {
            XElement e = base.MakeXElement(n);
            e.Add(XHelper.Attribute("NodeType", NodeType, ""));
            e.Add(XHelper.Attribute("MemMapAddress", Address.ToString(), ""));
            e.Add(XHelper.Attribute("NodeName", NodeName, ""));
            e.Add(XHelper.Attribute("NodeDescription", NodeDescription.ToString(), ""));

            return e;
        }

        /// <summary>
        /// NodeType is read before Address because the setter needs it for the reservation checks.
        /// The saved description replaces the one the setter copied from the cell. An empty cell
        /// name is then filled from that description and the address reserved, while a non-empty
        /// cell name overrides the saved description.
        /// </summary>
        public override void LoadFromXElement(XElement e)
        {
            base.LoadFromXElement(e);
            NodeType = XHelper.Read("NodeType", e, "");
            Address = Convert.ToInt32(XHelper.Read("MemMapAddress", e, ""));
            NodeName = XHelper.Read("NodeName", e, "");
            NodeDescription = XHelper.Read("NodeDescription", e, "");
            Memory = MemoryMap.Instance.GetInt(Address, MemoryType.Output);
            if (Memory.Name == string.Empty)
            {
                Memory.Name = NodeDescription;
                Utils.AddMemoryAddressReservedForControlIO(MemoryType.Output, NodeType, _Address);
            }
            else
            {
                NodeDescription = Memory.Name;
            }
        }
    }
}
