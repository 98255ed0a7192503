using RG.ControlIO.Interfaces;
using log4net;
using System;
using System.ComponentModel;
using System.Xml.Linq;
using Northwoods.GoXam.Model;
using ControlIO.Engine;
using RG.ControlIO.Converters;
using RG.ControlIO.Nodes.Plugins;
using System.Windows;
using RG.ControlIO.CommonClasses;

namespace RG.ControlIO.Nodes.MemMap.Inputs
{
    /// <summary>
    /// Input node that exposes one int slot of the shared memory map (input area); it mirrors
    /// InputFloat.
    /// </summary>
    public class InputInt : BaseNodeData, IMemoryMap
    {
        #region########## Private Fields
        private static readonly ILog log = LogManager.GetLogger(typeof(InputInt));
        #endregion ########## Private Fields

        #region ########## Exposed properties in the Settings Properties panel
        MemoryInt _Memory;

        public MemoryInt Memory
        {
            get
            {
                return _Memory;
            }
            set
            {
                var oldValue = _Memory;
                
                if (oldValue != value)
                {
                    _Memory = value;
                    // The rename handler follows the bound cell.
                    if (oldValue != null) oldValue.PropertyChanged -= Memory_PropertyChanged;
                    value.PropertyChanged += Memory_PropertyChanged;
                    // raise PropertyChangeEvent with the new value
                    RaisePropertyChanged("Memory", oldValue, value);
                }               
            }
        }


        /// <summary>
        /// -2 means never assigned and -1 means a temporary slot, so the first assignment is always
        /// applied.
        /// </summary>
        private int _Address = -2; // property not yet set
        public int Address
        {
            get
            {
                return _Address;
            }

            set
            {
                int oldValue = _Address;                
                if (oldValue != value)
                {
                    // A temporary slot (-1) was never reserved, so nothing is released.
                    if (oldValue != -1)
                    {
                        // The old slot is reset only when this node is its only user.
                        if (Utils.IsUniqueMemMapNode(this._receiver, this))
                        {
                            if (Utils.IsMemoryAddressReservedForControlIO(MemoryType.Input, NodeType, _Address))
                            {                                
                                // reset the old Memory property to its default value               
                                Memory = MemoryMap.Instance.GetInt(oldValue, MemoryType.Input);
                                // Resetting the value and clearing the name frees the slot.
                                Memory.Value = defaultPortValueInt;
                                Memory.Name = null;
                            }
                        }
                    }
                                             
                    // update Memory property with the new Memory connection
                    if(value == -1)  // return temporary memory
                    {
                        // Requesting -1 gets a temporary slot; its real address is stored below.
                        Memory = MemoryMap.Instance.GetInt(MemoryType.Input);
                    }
                    else
                    {
                        Memory = MemoryMap.Instance.GetInt(value, MemoryType.Input);
                    }
                    // The stored address comes from the memory map, so -1 is replaced by the
                    // temporary slot's address.
                    _Address = Memory.Address;

                    // set the new Node description
                    NodeDescription = Memory.Name;
                    // An empty name means an unclaimed slot, which this node type then reserves.
                    if (NodeDescription == string.Empty) // if it is a connection to a non-initialised memory reserved for the controlIO itself
                    {
                        Utils.AddMemoryAddressReservedForControlIO(MemoryType.Input, NodeType, _Address);
                    }

                    // raise PropertyChangeEvent
                    RaisePropertyChanged("Address", oldValue, _Address);
                }
            }
        }

        #endregion ########## Exposed properties in the Settings Properties panel
        
        #region ########## Constructors and Destructors
        public InputInt(ControlIO receiver, InputInt clone) : base(receiver)
        {
            NodeType = "InputInt";

            //#Add sockets
            AddOutputSocket(new InternalSocketIntOut());

            if (clone != null)
            {
                
                // Unlike InputFloat, the clone's address goes through the setter, so reservation
                // runs for the copy.
                Address = clone.Address;         
                             
            }
            else
            {
                
                Address = -1;                               
            }

            // Memory is fetched again and watched so that renames of the slot update the
            // description.
            Memory = MemoryMap.Instance.GetInt(Address, MemoryType.Input);
            NodeDescription = Memory.Name;
        }
        #endregion ########## Constructors and Destructors
              

        #region ########## Exposed Functions
        
        public override double ReadDouble(int indexFrom)
        {
            return Memory.Value;
        }
        #endregion ########## Exposed Functions

        #region ########## Exposed Callback Functions


        private void Memory_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // e.PropertyName: the name of the property that changed
            if (e.PropertyName == "Name")
            {
                NodeDescription = Memory.Name;
            }            
        }

        #endregion ########## Exposed Callback Functions

        #region ########## Exposed Life cycle Functions       

        public override void ExitNode(bool isApplicationExit = false)
        {
            // this method is called when:
            //      Reseting the diagram
            //      Loading a new diagram or when exiting the application
            //      When the node is deleted                 

            ResetNode();

            // The InputInt node is only writing to the Memory not reading. 
            if(Utils.IsUniqueMemMapNode(this._receiver, this))
            {
                var theMemory = MemoryMap.Instance.GetInt(this._Address, MemoryType.Input);
                // Only slots reserved by this node type lose their name and handler.
                if (Utils.IsMemoryAddressReservedForControlIO(MemoryType.Input, NodeType, this._Address))
                {
                    theMemory.PropertyChanged -= Memory_PropertyChanged;
                    theMemory.Name = null;
                }

                // The value is reset whenever this was the last node using the slot.
                theMemory.Value = defaultPortValueInt;

                MemoryMap.Instance.Update();               
                
            }
            

            // Removed last, because the uniqueness check above still counts this node.
            Utils.RemoveFromMemoryMapNodesList(this._receiver, this);
        }
        #endregion ########## Exposed Life cycle Functions



        #region ########## Exposed Messaging Functions


        /// <summary>
        /// Does nothing; ExitNode calls it before releasing memory.
        /// </summary>
        public override void ResetNode()
        {
        }

        public override XElement MakeXElement(XName n)
        {
            XElement node = base.MakeXElement(n);
            node.Add(XHelper.Attribute("NodeType", NodeType));
            node.Add(XHelper.Attribute("MemMapAddress", Address.ToString())); // overridden
            node.Add(XHelper.Attribute("NodeName", NodeName));
            node.Add(XHelper.Attribute("NodeDescription", NodeDescription.ToString()));
            return node;
        }

        public override void LoadFromXElement(XElement e) // not static because the function has been overridden. It is assumed that only overridable functions can be static
        {
            base.LoadFromXElement(e);
            NodeType = XHelper.Read("NodeType", e);
            // The setter runs here and reserves or releases slots.
            Address = Convert.ToInt32( XHelper.Read("MemMapAddress", e));// Address property also updates the proper Input1/Output1 
            NodeName = XHelper.Read("NodeName", e);
            NodeDescription = XHelper.Read("NodeDescription", e);


            Memory = MemoryMap.Instance.GetInt(Address, MemoryType.Input);
            // The InputInt node is a writer only node.
            // When MP_NotUsed_s memory is assigned to a node, MP_NotUsed_s.Name is changed from empty to the node description (defined in the constructor)
            // If # { Memory.Name == string.empty } then { Memory.Name is the node description --> then we need to reserved it before reseting it  }:
            if (Memory.Name == string.Empty)
            {                
                // A blank slot takes the saved description and is reserved, so the label survives
                // a reload.
                Memory.Name = NodeDescription;  // Before resetting the name to indicate it is being used, we reserved it.
                Utils.AddMemoryAddressReservedForControlIO(MemoryType.Input, NodeType, _Address);
            }
            else
            {
                // An existing slot name overrides the saved description.
                NodeDescription = Memory.Name;
            }            
        }

        #endregion ########## Exposed Messaging Functions

    }
}
