/*
 * Binds a graph node to one bit of the shared input memory map and shows that bit on the node's
 * single output port. Setting Address may reset and unname the previously bound bit, then binds
 * either the requested bit or, for -1, a bit handed out by the map, and reserves the address when
 * that bit's name is empty. The Memory setter moves the Name-change handler to whichever bit is
 * bound, so NodeDescription follows renames. ReadBit and UpdateInputsNodes read the bit live on
 * each call, ExitNode undoes the binding, and the XML methods save and restore the address, name
 * and description.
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

namespace RG.ControlIO.Nodes.MemMap.Inputs
{
    public class InputBit : BaseNodeData, IMemoryMap
    {
        // Logger instance obtained from log4net library.
        private static readonly ILog log = LogManager.GetLogger(typeof(InputBit));

        /// <summary>
        /// Assigning a different instance detaches Memory_PropertyChanged from the previous bit
        /// before attaching it to the new one, so a bit that is no longer bound cannot overwrite
        /// NodeDescription. Assigning the instance already held does nothing and raises no notice.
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
        /// -1 asks the map for a bit, and the stored value is always the address of the bit
        /// actually bound, never -1 itself.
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
                        // The old bit is reset to defaultPortValueBool and its name cleared only
                        // when Utils.IsUniqueMemMapNode holds and the old address is reserved for
                        // ControlIO under this NodeType. Otherwise the old bit keeps its value and
                        // name.
                        if (Utils.IsUniqueMemMapNode(_receiver, this))
                        {
                            if(Utils.IsMemoryAddressReservedForControlIO(MemoryType.Input, NodeType, _Address))
                            {
                                // Memory is pointed at the old bit first so the value and name
                                // writes below land on that bit; it is rebound to the new bit
                                // right after.
                                Memory = MemoryMap.Instance.GetBit(oldValue, MemoryType.Input);
                                Memory.Value = defaultPortValueBool;
                                Memory.Name = null;
                            }
                        }
                    }
                    //Connect to new Memory
                    if (value == -1)
                    {
                        // The overload without an address is used here, and the bit it returns
                        // supplies the real address on the next lines.
                        Memory = MemoryMap.Instance.GetBit(MemoryType.Input);
                    }
                    else
                    {
                        Memory = MemoryMap.Instance.GetBit(value, MemoryType.Input);
                    }
                    // Example: a request for -1 that gets back the bit at 12 stores 12, and the
                    // notice below carries (old, 12), not -1.
                    _Address = Memory.Address;
                    NodeDescription = Memory.Name;
                    // A reservation is made only for an exactly empty name. A named bit, or one
                    // whose name is null, is bound without reserving it.
                    if (NodeDescription == string.Empty)
                    {
                        Utils.AddMemoryAddressReservedForControlIO(MemoryType.Input, NodeType, _Address);
                    }
                    RaisePropertyChanged("Address", oldValue, _Address);
                }
            }
        }
        /// <summary>
        /// -2 differs from -1, so the constructor's first assignment of -1 is never skipped by the
        /// equality check.
        /// </summary>
        private int _Address = -2;
        
        /// <summary>
        /// NodeType is set first because the Address setter passes it to the reservation checks. A
        /// clone takes its source's address, so both nodes bind the same bit; a new node asks for
        /// -1.
        /// </summary>
        public InputBit(ControlIO receiver, InputBit clone)
            : base(receiver)
        {
            NodeType = "InputBit";
            
            //Add Output Port(Sockets)
            AddOutputSocket(new InternalSocketBitOut());
            
            if (clone != null)
            {
                this.Address = clone.Address;
            }
            else
            {
                //Initialize to A Free Address
                Address = -1;
            }

            //Important: Update node description.
            Memory = MemoryMap.Instance.GetBit(Address, MemoryType.Input);
            // Copies the bound bit's current name into the description, so the node shows that
            // name from the start.
            NodeDescription = Memory.Name;
        }
        
        /// <summary>
        /// Returns the live bit value with nothing cached between calls; indexFrom is not used.
        /// </summary>
        public override bool ReadBit(int indexFrom)
        {
            return Memory.Value;
        }
                      
        /// <summary>
        /// Colours output port 0 from the bound bit: the ON colour while it is true, otherwise the
        /// connected or the default colour, depending on whether the port is linked.
        /// </summary>
        public override void UpdateInputsNodes()
        {
            if (Memory.Value)
            {
                OutputPorts[0].Color = GlobalVariables.NodeDigitalPortONColor;
            }
            else
            {
                OutputPorts[0].Color = OutputPorts[0].IsLinked ? GlobalVariables.NodeConnectedPortColor : GlobalVariables.NodeDefaultPortColor;
            }
        }
        
        /// <summary>
        /// Only Name changes reach NodeDescription; value changes cause no update here.
        /// </summary>
        void Memory_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                NodeDescription = Memory.Name;
            }
        }

        /// <summary>
        /// ResetNode runs on every exit, before and regardless of the IsUniqueMemMapNode check.
        /// </summary>
        public override void ExitNode(bool isApplicationExit = false)
        {
            ResetNode();

            if (Utils.IsUniqueMemMapNode(_receiver, this))
            {
                // The bit is looked up again by _Address. The handler is detached and the name
                // cleared only for a reserved address, while the value reset and
                // MemoryMap.Instance.Update() happen in either case.
                var memoryBit = MemoryMap.Instance.GetBit(_Address, MemoryType.Input);
                if (Utils.IsMemoryAddressReservedForControlIO(MemoryType.Input, NodeType, _Address))
                {
                    memoryBit.PropertyChanged -= Memory_PropertyChanged;
                    memoryBit.Name = null;
                }
                memoryBit.Value = defaultPortValueBool;
                MemoryMap.Instance.Update();
            }
            Utils.RemoveFromMemoryMapNodesList(_receiver, this);  //All of this is for making sure it doesn't have problems when deleted and then undone.       
        }

        /// <summary>
        /// The resolved Address is saved, so a node created with -1 stores the address the map gave
        /// it.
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
        /// NodeType is read before Address because the Address setter uses it in the reservation
        /// checks. The Address setter sets NodeDescription, but the saved description then
        /// overwrites it. If the bound bit's name is empty, the saved description becomes the bit's
        /// name and the address is reserved. Otherwise the bit's existing name replaces the saved
        /// description.
        /// </summary>
        public override void LoadFromXElement(XElement e)
        {
            base.LoadFromXElement(e);
            NodeType = XHelper.Read("NodeType", e, "");
            Address = Convert.ToInt32(XHelper.Read("MemMapAddress", e, ""));
            NodeName = XHelper.Read("NodeName", e, "");
            NodeDescription = XHelper.Read("NodeDescription", e, "");
            Memory = MemoryMap.Instance.GetBit(Address, MemoryType.Input);
            if (Memory.Name == string.Empty)
            {
                Memory.Name = NodeDescription;
                Utils.AddMemoryAddressReservedForControlIO(MemoryType.Input, NodeType, _Address);
            }
            else
            {
                NodeDescription = Memory.Name;
            }
        }
    }
}
