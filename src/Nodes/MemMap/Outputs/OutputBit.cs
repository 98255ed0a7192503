using System;
using System.ComponentModel;
using System.Xml.Linq;
using RG.ControlIO.CommonClasses;
using RG.ControlIO.Global;
using ControlIO.Engine;
using RG.ControlIO.Interfaces;
using Northwoods.GoXam;
using Northwoods.GoXam.Model;
using log4net;
using RG.ControlIO.Nodes.Plugins;

namespace RG.ControlIO.Nodes.MemMap.Outputs
{
    /// <summary>
    /// Diagram node bound to one bit of output memory: the input port writes the bit, and the
    /// output port shows the bit as it stands in memory.
    /// </summary>
    public class OutputBit : BaseNodeData, IMemoryMap
    {
        // Logger instance obtained from log4net library.
        private static readonly ILog log = LogManager.GetLogger(typeof(OutputBit));

        public bool OutputValue
        {
            get { return _OutputValue; }
            set
            {
                // Equal values return early, so no change notice is raised for a write of the same
                // value.
                if (value == _OutputValue) return;
                var oldValue = _OutputValue;
                _OutputValue = value;
                RaisePropertyChanged("OutputValue", oldValue, value);
            }
        }
        private bool _OutputValue = false;

        /// <summary>
        /// The setter raises a change notice only when a different MemoryBit object is assigned.
        /// </summary>
        public MemoryBit Memory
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
        private MemoryBit _Memory;

        /// <summary>
        /// The value -1 asks the memory map for a free bit; any other value binds that exact
        /// address.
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
                        // The old bit is only cleared when no other node shares this address, and
                        // only if the reservation is held under this node's type, so a name set
                        // elsewhere is kept.
                        if (Utils.IsUniqueMemMapNode(_receiver, this))
                        {
                            // This reads _Address, which still holds oldValue at this point
                            // because it is only reassigned further down.
                            if(Utils.IsMemoryAddressReservedForControlIO(MemoryType.Output, NodeType, _Address))
                            {
                                Memory = MemoryMap.Instance.GetBit(oldValue, MemoryType.Output);
                                Memory.Value = defaultPortValueBool;
                                Memory.Name = null;
                            }
                        }
                    }
                    //Connect to new Memory
                    if (value == -1)
                    {
                        Memory = MemoryMap.Instance.GetBit(MemoryType.Output);
                    }
                    else
                    {
                        Memory = MemoryMap.Instance.GetBit(value, MemoryType.Output);
                    }
                    // The stored address is the one the memory map returned, so after a request of
                    // -1 it holds the real free address, not -1.
                    _Address = Memory.Address;
                    NodeDescription = Memory.Name;
                    // An empty name means nothing else claims the bit, so this node's type
                    // reserves it; a bit that already has a name is shared without a new
                    // reservation.
                    if(NodeDescription == string.Empty)
                    {
                        Utils.AddMemoryAddressReservedForControlIO(MemoryType.Output, NodeType, _Address);
                    }
                    // The notice carries the real address held in _Address, even when -1 was asked
                    // for.
                    RaisePropertyChanged("Address", oldValue, _Address);
                }
            }
        }
        /// <summary>
        /// The starting value -2 differs from -1, so the first assignment of -1 in the constructor
        /// is always seen as a change and skips the release step.
        /// </summary>
        private int _Address = -2;
                
        public OutputBit(ControlIO receiver, OutputBit clone) : base(receiver)
        {
            NodeType = "OutputBit";
            
            //Add Input Port(Sockets)
            AddInputSocket(new InternalSocketBitIn());
            
            //Add Output Port(Sockets)
            AddOutputSocket(new InternalSocketBitOut());

            // A clone binds to the same address as its source and does not take a new free bit.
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
            Memory = MemoryMap.Instance.GetBit(Address, MemoryType.Output);
            NodeDescription = Memory.Name;
        }

        
        public override void WriteBit(bool value, int indexTo)
        {
            try
            {
                // Incoming data is written straight through to memory, so other readers see it in
                // the same cycle.
                hasInputs = true;
                OutputValue = value;
                Memory.Value = value;
                var port = InputPorts[indexTo];
                if (value)
                {
                    port.Color = GlobalVariables.NodeDigitalPortONColor;
                }
                else
                {
                    port.Color = port.IsLinked ? GlobalVariables.NodeConnectedPortColor : GlobalVariables.NodeDefaultPortColor;
                }
            }
            catch(Exception ex)
            {
                log.Error(ex.Message);
            }
        }

        /// <summary>
        /// In a cycle where this node has not run, the value is taken from memory, so writes from
        /// other nodes or devices still show on the port.
        /// </summary>
        public override bool ReadBit(int indexFrom)
        {
            // We read the data from the Memory Bit because it can be written from other nodes (i.e ScriptNode), 
            // or from the input devices (EtherNet/IP, MODBUS, ADS and so on) in the next processing cycle for the OutputBit Node.
            if (!executedInCurrentProcessingCycle)
            {
                OutputValue = Memory.Value; 
            }
            
            var port = OutputPorts[indexFrom];
            if (OutputValue)
            {
                port.Color = GlobalVariables.NodeDigitalPortONColor;
            }
            else
            {
                port.Color = port.IsLinked ? GlobalVariables.NodeConnectedPortColor : GlobalVariables.NodeDefaultPortColor;
            }
            return OutputValue;
        }


        // This method is for reading MemoryBit value and then display it on node output port.
        public override void UpdateOutputsAndMemoriesNodes()
        {
            // The output port only shows the memory value, so the first port is always refreshed.
            ReadBit(0);
        }

        void Memory_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                NodeDescription = Memory.Name;
            }
        }

        public override void ExitNode(bool isApplicationExit = false)
        {
            // The bit, its name and reservation are only reset for the last node on this address;
            // the node is always dropped from the node list so that undoing a delete can add it
            // back cleanly.
            if (Utils.IsUniqueMemMapNode(_receiver, this))
            {
                ResetNode();
                var memoryBit = MemoryMap.Instance.GetBit(_Address, MemoryType.Output);
                if (Utils.IsMemoryAddressReservedForControlIO(MemoryType.Output, NodeType, _Address))
                {
                    memoryBit.PropertyChanged -= Memory_PropertyChanged;
                    memoryBit.Name = null;
                }
                memoryBit.Value = defaultPortValueBool;
                MemoryMap.Instance.Update();
            }
            Utils.RemoveFromMemoryMapNodesList(_receiver, this);  //All of this is for making sure it doesn't have problems when deleted and then undone.            
        }

        public override void ResetNode()
        {
            Memory.Value = defaultPortValueBool;
        }

        public override XElement MakeXElement(XName n)
        {
            XElement e = base.MakeXElement(n);
            e.Add(XHelper.Attribute("NodeType", NodeType, ""));
            e.Add(XHelper.Attribute("MemMapAddress", Address.ToString(), ""));
            e.Add(XHelper.Attribute("NodeName", NodeName, ""));
            // NodeDescription is written without a null check, so it must not be null when the
            // node is saved.
            e.Add(XHelper.Attribute("NodeDescription", NodeDescription.ToString(), ""));
           
            return e;
        }
       
        public override void LoadFromXElement(XElement e)
        {
            base.LoadFromXElement(e);
            NodeType = XHelper.Read("NodeType", e, "");
            // A missing or blank address attribute is read as "", which Convert.ToInt32 cannot
            // parse and throws on.
            Address = Convert.ToInt32(XHelper.Read("MemMapAddress", e, ""));
            NodeName = XHelper.Read("NodeName", e, "");
            NodeDescription = XHelper.Read("NodeDescription", e, "");
            Memory = MemoryMap.Instance.GetBit(Address, MemoryType.Output);
            // An unnamed bit takes the saved description and this node reserves it; a bit already
            // named keeps its current name, which overrides the description in the file.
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
