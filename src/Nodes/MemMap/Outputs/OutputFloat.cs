/*
 * Binds a graph node to one float cell of the shared output memory map, taking a value on its
 * input socket and offering it on its output socket. WriteDouble narrows the incoming double to
 * float, caches it in OutputValue and stores it in the cell. ReadDouble returns that cached value
 * when the node already ran this cycle, and otherwise reloads it from the cell first. Changing
 * Address may reset and unname the old cell, binds the requested cell or one chosen by the map for
 * -1, and reserves the address when the cell's name is empty. ExitNode undoes the binding, and the
 * XML methods save and restore the address and names.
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
    public class OutputFloat : BaseNodeData, IMemoryMap
    {
        // Logger instance obtained from log4net library.
        private static readonly ILog log = LogManager.GetLogger(typeof(OutputFloat));
        
        /// <summary>
        /// The last value written or reloaded, which ReadDouble serves. An equal assignment returns
        /// early without a notice. Because a float NaN never equals itself, assigning NaN always
        /// raises the notice.
        /// </summary>
        public float OutputValue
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
        private float _OutputValue = 0f;

        /// <summary>
        /// Assigning a different cell detaches Memory_PropertyChanged from the old one before
        /// attaching it to the new one. Assigning the same instance does nothing.
        /// </summary>
        public MemoryFloat Memory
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
        private MemoryFloat _Memory;

        /// <summary>
        /// -1 asks the map for a cell, and the stored value is the bound cell's address. Example:
        /// requesting -1 and receiving the cell at 7 stores 7 and raises the notice with (old, 7).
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
                        // The old cell is reset to defaultPortValueFloat and unnamed only when
                        // IsUniqueMemMapNode holds and the old address is reserved under this
                        // NodeType. Otherwise it keeps its value and name.
                        if (Utils.IsUniqueMemMapNode(_receiver, this))
                        {
                            if(Utils.IsMemoryAddressReservedForControlIO(MemoryType.Output, NodeType, _Address))
                            {
                                // Memory is pointed at the old cell so the reset writes below land
                                // there. It is rebound to the new cell a few lines later.
                                Memory = MemoryMap.Instance.GetFloat(oldValue, MemoryType.Output);
                                Memory.Value = defaultPortValueFloat;
                                Memory.Name = null;
                            }
                        }
                    }
                    //Connect to new Memory
                    if (value == -1)
                    {
                        // The overload without an address is used, and the returned cell's Address
                        // becomes _Address.
                        Memory = MemoryMap.Instance.GetFloat(MemoryType.Output);
                    }
                    else
                    {
                        Memory = MemoryMap.Instance.GetFloat(value, MemoryType.Output);
                    }
                    _Address = Memory.Address;
                    NodeDescription = Memory.Name;
                    // Only an exactly empty name leads to a reservation. A named cell, or a cell
                    // whose name is null, is bound unreserved.
                    if (NodeDescription == string.Empty)
                    {
                        Utils.AddMemoryAddressReservedForControlIO(MemoryType.Output, NodeType, _Address);
                    }
                    RaisePropertyChanged("Address", oldValue, _Address);
                }
            }
        }
        /// <summary>
        /// -2 differs from -1, so the constructor's first assignment of -1 always runs the setter
        /// body.
        /// </summary>
        private int _Address = -2;

        /// <summary>
        /// NodeType is set before Address because the setter's reservation checks use it. A clone
        /// copies its source's address and binds the same cell, while a new node requests -1.
        /// </summary>
        public OutputFloat(ControlIO receiver, OutputFloat clone)
            : base(receiver)
        {
            NodeType = "OutputFloat";
            
            //Add Input Port(Sockets)
            AddInputSocket(new InternalSocketFloatIn());
            
            //Add Output Port(Sockets)
            AddOutputSocket(new InternalSocketFloatOut());
            
            if (clone != null)
            {
                Address = clone._Address;
            }
            else
            {
                //Initialize to A Free Address
                Address = -1;
            }

            //Important: Update node description.
            Memory = MemoryMap.Instance.GetFloat(Address, MemoryType.Output);
            NodeDescription = Memory.Name;
        }
        
        /// <summary>
        /// Convert.ToSingle narrows the double to the nearest float, so 0.1 is stored as the
        /// closest float, and a value beyond float range becomes infinity. Both OutputValue and the
        /// cell get the narrowed value. indexTo is not used. hasInputs is set before the
        /// conversion, and any exception is logged by message only, leaving the cell as it was.
        /// </summary>
        public override void WriteDouble(double value, int indexTo)
        {
            try
            {
                hasInputs = true;
                OutputValue = Convert.ToSingle(value);
                Memory.Value = OutputValue;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
        }

        /// <summary>
        /// When the node already ran this cycle, the value from WriteDouble is returned unchanged;
        /// otherwise OutputValue is refreshed from the cell first. indexFrom is unused, and the
        /// float widens to double without loss.
        /// </summary>
        public override double ReadDouble(int indexFrom)
        {
            // We read the data from the Memory Float because it can be written from other nodes (i.e ScriptNode), 
            // or from the input devices (EtherNet/IP, MODBUS, ADS and so on) in the next processing cycle for the OutputFloat Node.
            if (!executedInCurrentProcessingCycle)
            {
                OutputValue = Memory.Value; 
            }
            return OutputValue;
        }


        // This method is for reading MemoryFloat value and then display it on node output port.
        public override void UpdateOutputsAndMemoriesNodes()
        {
            // Called to refresh OutputValue from the cell; the returned value is discarded, and no
            // port colour is set.
            ReadDouble(0);
        }

        
        /// <summary>
        /// Only Name changes are copied into NodeDescription; value changes are ignored here.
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
            // Only the last node on this address resets it and clears its name and reservation.
            if (Utils.IsUniqueMemMapNode(_receiver, this))
            {
                // Writes defaultPortValueFloat to the currently bound Memory before the cell is
                // fetched again below.
                ResetNode();

                // The cell is fetched again by _Address. Only a reserved address gets the handler
                // detached and the name cleared, while the value reset and
                // MemoryMap.Instance.Update() happen either way.
                var memoryFloat = MemoryMap.Instance.GetFloat(_Address, MemoryType.Output);
                if (Utils.IsMemoryAddressReservedForControlIO(MemoryType.Output, NodeType, _Address))
                {
                    memoryFloat.PropertyChanged -= Memory_PropertyChanged;
                    memoryFloat.Name = null;
                }
                memoryFloat.Value = defaultPortValueFloat;
                MemoryMap.Instance.Update();
            }
            // The node leaves the list even when IsUniqueMemMapNode was false and the cell was
            // left untouched.
            Utils.RemoveFromMemoryMapNodesList(_receiver, this);  //All of this is for making sure it doesn't have problems when deleted and then undone.          
        }

        /// <summary>
        /// Resets only the cell; OutputValue keeps its last value until a later reload from the
        /// cell.
        /// </summary>
        public override void ResetNode()
        {
            Memory.Value = defaultPortValueFloat;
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
        /// NodeType is read before Address because the Address setter needs it for the reservation
        /// checks. The saved description overwrites the one the setter took from the cell. Then an
        /// empty cell name is filled from that description and the address is reserved; a non-empty
        /// cell name wins over the saved description.
        /// </summary>
        public override void LoadFromXElement(XElement e)
        {
            base.LoadFromXElement(e);
            NodeType = XHelper.Read("NodeType", e, "");
            Address = Convert.ToInt32(XHelper.Read("MemMapAddress", e, ""));
            NodeName = XHelper.Read("NodeName", e, "");
            NodeDescription = XHelper.Read("NodeDescription", e, "");
            Memory = MemoryMap.Instance.GetFloat(Address, MemoryType.Output);
            if(Memory.Name == string.Empty)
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
