/*
 * Binds a graph node to one date-time cell of the internal memory map and moves values between the
 * graph and that cell as tick counts. The Address setter picks the cell, releases the previous one
 * when this node was its only user, and rebinds Memory. The Memory setter keeps a rename handler
 * on the bound cell so that NodeDescription follows the cell's name. Values written arrive in
 * WriteDouble and go to the cell. ReadDouble refreshes OutputValue from the cell and
 * UpdateOutputsAndMemoriesNodes formats it for display. ExitNode and LoadFromXElement clear and
 * restore the cell's name and address reservation.
 */
using ControlIO.Engine;
using log4net;
using Northwoods.GoXam.Model;
using RG.ControlIO.CommonClasses;
using RG.ControlIO.Global;
using RG.ControlIO.Nodes.Plugins;
using System;
using System.ComponentModel;
using System.Xml.Linq;

namespace RG.ControlIO.Nodes.MemMap.InternalMemories
{
    public class InternalMemoryDateTime : BaseNodeData, Interfaces.IMemoryMap
    {
        // Cache logger reference into static variable.
        static readonly ILog log = LogManager.GetLogger(typeof(InternalMemoryDateTime));

        #region Constructor
        public InternalMemoryDateTime(ControlIO receiver, InternalMemoryDateTime clone) : base(receiver)
        {
            NodeType = "InternalMemoryDateTime";
            this.AddInputSocket(new InternalSocketDateTimeIn());
            this.AddOutputSocket(new InternalSocketDateTimeOut());

            if (clone != null)
            {
                // Copying the clone's address makes the copy share the same memory cell; without a
                // clone, -1 lets the setter choose the cell.
                Address = clone._Address; // Assign needed variable
            }
            else
            {
                Address = -1;             // Set default
            }

            // The Memory setter attaches the handler, so renaming the memory updates NodeDescription.
            Memory = MemoryMap.Instance.GetDateTime(Address, MemoryType.Internal);
            // The description shown on the node starts as the cell's name, so nodes on one cell
            // show the same text.
            NodeDescription = Memory.Name;
        }
        #endregion

        #region Properties
        private DateTime _OutputValue;
        public DateTime OutputValue
        {
            get { return _OutputValue; }
            set
            {
                // Equal values return early, so no change event is raised when a write repeats the
                // current value.
                if (value == _OutputValue)
                    return;
                DateTime oldValue = _OutputValue;
                _OutputValue = value;
                RaisePropertyChanged("OutputValue", oldValue, value);
            }
        }

        private MemoryDateTime _Memory;
        public MemoryDateTime Memory
        {
            get { return _Memory; }
            set
            {
                MemoryDateTime oldValue = _Memory;
                // Reassigning the same cell does nothing, so the handler is never attached twice
                // to one cell.
                if (oldValue != value)
                {
                    _Memory = value; RaisePropertyChanged("Memory", oldValue, value);
                    // The rename handler follows the bound cell.
                    if (oldValue != null) oldValue.PropertyChanged -= Memory_PropertyChanged;
                    value.PropertyChanged += Memory_PropertyChanged;
                }
            }
        }

        private string _NodeValue;
        public string NodeValue
        {
            get { return _NodeValue; }
            set
            {
                string oldValue = _NodeValue;
                if (oldValue != value)
                {
                    _NodeValue = value;
                    RaisePropertyChanged("NodeValue", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Starting at -2 makes the first assignment, including -1, differ from the old value, so
        /// the setter always runs from the constructor.
        /// </summary>
        private int _Address = -2;
        public int Address
        {
            get { return _Address; }
            set
            {
                int oldValue = _Address;
                if (oldValue != value)
                {
                    // The old cell is cleared only when it was a real address, this node is its
                    // only user and the address is reserved for this node type; otherwise other
                    // nodes on it keep their value and name.
                    if ((oldValue != -1) && Utils.IsUniqueMemMapNode(_receiver, this) && Utils.IsMemoryAddressReservedForControlIO(MemoryType.Internal, this.NodeType, _Address))
                    {
                        Memory = MemoryMap.Instance.GetDateTime(oldValue, MemoryType.Internal);
                        Memory.Value = defaultPortValueDateTime;
                        Memory.Name = null;
                    }

                    // For -1 the overload without an address supplies the cell, and its Address is
                    // stored below in place of -1.
                    if (value == -1)
                    {
                        Memory = MemoryMap.Instance.GetDateTime(MemoryType.Internal);
                    }
                    else
                    {
                        Memory = MemoryMap.Instance.GetDateTime(value, MemoryType.Internal);
                    }

                    _Address = Memory.Address;
                    NodeDescription = Memory.Name;

                    // An unnamed cell gets its address reserved for this node type, which is the
                    // condition the release branch above checks later.
                    if (NodeDescription == String.Empty)
                    {
                        Utils.AddMemoryAddressReservedForControlIO(MemoryType.Internal, NodeType, _Address);
                    }
                    // The event reports the address actually stored, also when -1 was asked for.
                    RaisePropertyChanged("Address", oldValue, _Address);
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// This method Write a date and time, given as ticks, in this variable.
        /// </summary>
        /// <param name="value">Stores the value that will be written.</param>
        public override void WriteDouble(double value, int indexTo)
        {
            try

            {
               
                // hasInputs is set before the conversion, so it stays set even when the conversion
                // below throws.
                hasInputs = true;
                // Ticks beyond the DateTime range, such as negative ones, make the constructor
                // throw; the catch logs it and both OutputValue and the cell keep their previous
                // value.
                OutputValue = new DateTime((long)value);
                Memory.Value = OutputValue;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
        }


        /// <summary>
        /// This method Read the date and time of this variable as ticks.
        /// </summary>
        /// <returns>
        /// Returns the ticks of the current Memory.Value.
        /// </returns>
        public override double ReadDouble(int indexFrom)
        {
            // Once the node has run in the current cycle, the cached OutputValue is returned and
            // the cell is not read again.
            if (!executedInCurrentProcessingCycle)
            {
                OutputValue = Memory.Value;
            }

            return OutputValue.Ticks;
        }

        public override void UpdateOutputsAndMemoriesNodes()
        {
            ReadDouble(0);
            // The display text uses a four-digit year, two-digit month and day and a 24-hour
            // clock, for example midnight shows as 00:00:00.
            NodeValue = OutputValue.ToString("yyyy-MM-dd HH:mm:ss");
        }

        private void Memory_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only renames are handled here; value changes on the cell do not touch the node.
            if (e.PropertyName == "Name")
            {
                NodeDescription = Memory.Name;
            }
        }

        public override void ExitNode(bool isApplicationExit = false)
        {
            // The last node on the cell resets it before it is released, so a node that is removed
            // while others share the cell leaves their value alone.
            if (Utils.IsUniqueMemMapNode(_receiver, this))
            {
                ResetNode();
                // The handler is removed from the cell at _Address, the cell Memory is bound to.
                MemoryDateTime memory = MemoryMap.Instance.GetDateTime(_Address, MemoryType.Internal);
                memory.PropertyChanged -= Memory_PropertyChanged;
                memory.Name = null;

                MemoryMap.Instance.Update();
            }

            // The node leaves the list only after the uniqueness check above has used it.
            Utils.RemoveFromMemoryMapNodesList(_receiver, this);
        }

        /// <summary>
        /// Defines the actions done for this node type when the node is reseted.
        /// </summary>
        public override void ResetNode()
        {
            Memory.Value = defaultPortValueDateTime;
        }

        public override XElement MakeXElement(XName n)
        {
            XElement e = base.MakeXElement(n);

            e.Add(XHelper.Attribute("NodeType", NodeType, ""));
            // The resolved address is saved, so reloading binds the same cell instead of asking
            // for a new one.
            e.Add(XHelper.Attribute("MemMapAddress", Address.ToString(), ""));
            e.Add(XHelper.Attribute("NodeName", NodeName, ""));
            e.Add(XHelper.Attribute("NodeDescription", NodeDescription.ToString(), ""));

            return e;
        }

        public override void LoadFromXElement(XElement e)
        {
            base.LoadFromXElement(e);
            if (NodeType == null)
            {
                NodeType = XHelper.Read("NodeType", e, "");
            }
            // Setting Address binds the cell and sets NodeDescription from its name; the next two
            // lines then overwrite the description with the saved text.
            Address = Convert.ToInt32(XHelper.Read("MemMapAddress", e, ""));
            NodeName = XHelper.Read("NodeName", e, "");
            NodeDescription = XHelper.Read("NodeDescription", e, "");

            Memory = MemoryMap.Instance.GetDateTime(Address, MemoryType.Internal);

            // An unnamed cell takes the saved description and is reserved again; a named cell
            // keeps its name and the node shows that name instead of the saved one.
            if (Memory.Name == String.Empty)
            {
                Memory.Name = NodeDescription;
                Utils.AddMemoryAddressReservedForControlIO(MemoryType.Internal, NodeType, _Address);
            }
            else
            {
                NodeDescription = Memory.Name;
            }
        }
        #endregion
    }
}
