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
    /// Input node that exposes one float slot of the shared memory map (input area) as an output
    /// socket; ReadDouble returns the slot's current value.
    /// </summary>
    public class InputFloat : BaseNodeData, IMemoryMap
    {
        #region########## Private Fields
        private static readonly ILog log = LogManager.GetLogger(typeof(InputFloat));
        #endregion ########## Private Fields

        #region ########## Exposed properties in the Settings Properties panel
        MemoryFloat _Memory;
        public MemoryFloat Memory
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
        /// -2 means never assigned and -1 means a temporary slot, so the first real assignment
        /// never matches the old value and is not skipped.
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
                    // A temporary slot (-1) was never reserved, so there is nothing to release.
                    if (oldValue != -1)
                    {
                        // The old slot is reset only when no other node still points at it, so a
                        // shared address keeps its value and name.
                        if (Utils.IsUniqueMemMapNode(this._receiver, this))
                        {
                            if (Utils.IsMemoryAddressReservedForControlIO(MemoryType.Input, NodeType, _Address))
                            {
                                // reset the old Memory property to its default value               
                                Memory = MemoryMap.Instance.GetFloat(oldValue, MemoryType.Input);
                                // Resetting the value and clearing the name releases the slot for
                                // other nodes.
                                Memory.Value = defaultPortValueFloat;
                                Memory.Name = null;
                            }
                        }
                    }

                    // update Memory property with the new Memory connection
                    if(value == -1)  // return temporary memory
                    {
                        // No address was given, so the memory map hands out a temporary slot and
                        // its real address is read back below.
                        Memory = MemoryMap.Instance.GetFloat(MemoryType.Input);
                    }
                    else
                    {
                        Memory = MemoryMap.Instance.GetFloat(value, MemoryType.Input);
                    }
                    // The stored address is the one the memory map returned, not the requested
                    // value, so -1 becomes the address of the temporary slot.
                    _Address = Memory.Address;

                    // set the new Node description
                    NodeDescription = Memory.Name;
                    // An empty name marks a slot nobody has named yet, so this node reserves it
                    // for its node type.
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
        /// <summary>
        /// Passing clone copies its address into the backing field without running the setter, so
        /// the clone does not reserve or reset memory.
        /// </summary>
        public InputFloat(ControlIO receiver, InputFloat clone) : base(receiver)
        {
            NodeType = "InputFloat";

            //#Add sockets
            AddOutputSocket(new InternalSocketFloatOut());

            if (clone != null)
            {
                /////////////////////////////////////   properties with Update   /////////////////////////////////////
                _Address = clone.Address;         
            }
            else
            {
                /////////////////////////////////////   properties with Update   /////////////////////////////////////
                Address = -1;
            }

            // Memory is fetched again from the final address; its setter watches it, so later
            // renames of the slot update the description.
            Memory = MemoryMap.Instance.GetFloat(Address, MemoryType.Input);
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

            // The InputFloat node is only writing to the Memory It does not read ever.
            if(Utils.IsUniqueMemMapNode(this._receiver, this))
            {
                // The slot is looked up by address rather than through Memory, so cleanup works
                // even if Memory was swapped.
                var theMemory = MemoryMap.Instance.GetFloat(this._Address, MemoryType.Input);

                // Only a slot this node type reserved loses its name and handler; a user-named
                // slot keeps its name.
                if (Utils.IsMemoryAddressReservedForControlIO(MemoryType.Input, NodeType, this._Address))
                {
                    theMemory.PropertyChanged -= Memory_PropertyChanged;
                    theMemory.Name = null;
                }

                // The value is reset for every last-user exit, so an orphaned slot never keeps a
                // stale output.
                theMemory.Value = defaultPortValueFloat;

                // Update pushes the reset to the memory map before this node leaves the list.
                MemoryMap.Instance.Update();
                
            }
            // The node is removed from the list last; IsUniqueMemMapNode above still needs to
            // count it.
            Utils.RemoveFromMemoryMapNodesList(this._receiver, this);
        }
        #endregion ########## Exposed Life cycle Functions



        #region ########## Exposed Messaging Functions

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
            // Setting Address here runs the setter, which reserves or releases slots as a side
            // effect.
            Address = Convert.ToInt32( XHelper.Read("MemMapAddress", e));// Address property also updates the proper Input1/Output1 
            NodeName = XHelper.Read("NodeName", e);
            NodeDescription = XHelper.Read("NodeDescription", e);

            // Fetched again after the saved description is read, so a blank slot can take that
            // description below.
            Memory = MemoryMap.Instance.GetFloat(Address, MemoryType.Input);

            // The InputFloat node is a writer only node.
            // When MP_NotUsed_s memory is assigned to a node, MP_NotUsed_s.Name is changed from empty to the node description (defined in the constructor)
            // If # { Memory.Name == string.empty } then { Memory.Name is the node description --> then we need to reserved it before reseting it  }:
            if (Memory.Name == string.Empty)
            {                
                // The slot is named after the saved description and reserved, so a reload keeps
                // the label the user saw.
                Memory.Name = NodeDescription;  // Before resetting the name to indicate it is being used, we reserved it.
                Utils.AddMemoryAddressReservedForControlIO(MemoryType.Input, NodeType, _Address);
            }
            else
            {
                // A slot that already has a name wins over the saved description.
                NodeDescription = Memory.Name;
            }            
        }

        #endregion ########## Exposed Messaging Functions

    }
}
