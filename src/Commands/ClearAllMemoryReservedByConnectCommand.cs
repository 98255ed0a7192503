/*
 * Releases every memory slot recorded in GlobalVariables.MemAddressesAllocatedByConnect. For each
 * entry it looks up the matching bit, int, float, DateTime or TimeSpan cell in the MemoryMap
 * singleton by address and memory type. It clears that cell's name, sets its value back to the
 * socket default from GlobalConstants, and then calls MemoryMap.Update. The list is emptied once
 * every entry is handled. Any exception stops the pass and is logged through the receiver window
 * if one was given, otherwise through this class's log4net logger.
 */
using log4net;
using RG.ControlIO.CommonClasses;
using RG.ControlIO.Global;
using System;
using System.Windows.Input;

namespace RG.ControlIO.Commands
{
    public class ClearAllMemoryReservedByConnectCommand : ICommand
    {
        //Private Variables
        private readonly static ILog log = LogManager.GetLogger(typeof(ClearAllMemoryReservedByConnectCommand));
        /// <summary>
        /// Optional. It is null when built with the parameterless constructor or with an object
        /// that is not a ControlIO; errors then go to the static log.
        /// </summary>
        private ControlIO _receiver;

        public ClearAllMemoryReservedByConnectCommand()
        {

        }
        public ClearAllMemoryReservedByConnectCommand(object receiver)
        {
            _receiver = receiver as ControlIO;
        }

        private void propChanged_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            CanExecuteChanged(this, e);
        }
        public bool CanExecute(object parameter)
        {
            return true;
        }
        public event EventHandler CanExecuteChanged;
        public void Execute(object parameter)
        {
            try
            {
                // Count is read on every pass. An entry whose Nodetype matches none of the fifteen
                // names is skipped without a reset, but Update is still called for it.
                for (int i = 0; i < GlobalVariables.MemAddressesAllocatedByConnect.Count; i++)
                {
                    // The input, output and internal-memory variants of one value type share the
                    // same reset. Nodetype is compared by exact, case-sensitive string equality.
                    if (GlobalVariables.MemAddressesAllocatedByConnect[i].Nodetype == "InputBit"
                        || GlobalVariables.MemAddressesAllocatedByConnect[i].Nodetype == "OutputBit"
                        || GlobalVariables.MemAddressesAllocatedByConnect[i].Nodetype == "InternalMemoryBit")
                    {
                        global::ControlIO.Engine.MemoryBit bit = global::ControlIO.Engine.MemoryMap.Instance.GetBit(GlobalVariables.MemAddressesAllocatedByConnect[i].MemAddress, GlobalVariables.MemAddressesAllocatedByConnect[i].MemoryType);
                        bit.Name = null;//reset name
                        bit.Value = GlobalConstants.defaultSocketValueBool;//reset value
                    }
                    else if (GlobalVariables.MemAddressesAllocatedByConnect[i].Nodetype == "InputInt"
                        || GlobalVariables.MemAddressesAllocatedByConnect[i].Nodetype == "OutputInt"
                        || GlobalVariables.MemAddressesAllocatedByConnect[i].Nodetype == "InternalMemoryInt")
                    {
                        global::ControlIO.Engine.MemoryInt integer = global::ControlIO.Engine.MemoryMap.Instance.GetInt(GlobalVariables.MemAddressesAllocatedByConnect[i].MemAddress, GlobalVariables.MemAddressesAllocatedByConnect[i].MemoryType);
                        integer.Name = null;
                        integer.Value = GlobalConstants.defaultSocketValueInt;
                    }
                    else if (GlobalVariables.MemAddressesAllocatedByConnect[i].Nodetype == "InputFloat"
                        || GlobalVariables.MemAddressesAllocatedByConnect[i].Nodetype == "OutputFloat"
                        || GlobalVariables.MemAddressesAllocatedByConnect[i].Nodetype == "InternalMemoryFloat")
                    {
                        global::ControlIO.Engine.MemoryFloat floating = global::ControlIO.Engine.MemoryMap.Instance.GetFloat(GlobalVariables.MemAddressesAllocatedByConnect[i].MemAddress, GlobalVariables.MemAddressesAllocatedByConnect[i].MemoryType);
                        floating.Name = null;
                        floating.Value = GlobalConstants.defaultSocketValueFloat;
                    }
                    else if (GlobalVariables.MemAddressesAllocatedByConnect[i].Nodetype == "InputDateTime"
                        || GlobalVariables.MemAddressesAllocatedByConnect[i].Nodetype == "OutputDateTime"
                        || GlobalVariables.MemAddressesAllocatedByConnect[i].Nodetype == "InternalMemoryDateTime")
                    {
                        global::ControlIO.Engine.MemoryDateTime dateTime = global::ControlIO.Engine.MemoryMap.Instance.GetDateTime(GlobalVariables.MemAddressesAllocatedByConnect[i].MemAddress, GlobalVariables.MemAddressesAllocatedByConnect[i].MemoryType);
                        dateTime.Name = null;
                        dateTime.Value = GlobalConstants.defaultSocketValueDateTime;
                    }
                    else if (GlobalVariables.MemAddressesAllocatedByConnect[i].Nodetype == "InputTimeSpan"
                        || GlobalVariables.MemAddressesAllocatedByConnect[i].Nodetype == "OutputTimeSpan"
                        || GlobalVariables.MemAddressesAllocatedByConnect[i].Nodetype == "InternalMemoryTimeSpan")
                    {
                        global::ControlIO.Engine.MemoryTimeSpan timeSpan = global::ControlIO.Engine.MemoryMap.Instance.GetTimeSpan(GlobalVariables.MemAddressesAllocatedByConnect[i].MemAddress, GlobalVariables.MemAddressesAllocatedByConnect[i].MemoryType);
                        timeSpan.Name = null;
                        timeSpan.Value = GlobalConstants.defaultSocketValueTimeSpan;
                    }
                    // Called once per entry, right after that entry's reset, rather than once
                    // after the loop.
                    global::ControlIO.Engine.MemoryMap.Instance.Update();
                }
                // Cleared only when the whole loop finishes. If an exception escapes mid-loop, the
                // list keeps every entry, including those already reset, so a later run walks them
                // all again.
                GlobalVariables.MemAddressesAllocatedByConnect.Clear();
            }
            catch (Exception ex)
            {
                // Error_Clearing_Memory is a format string that takes the exception message as its
                // only argument. Without a receiver the error goes to this class's own log.
                if (_receiver != null) _receiver.WriteLoggerError(string.Format(Properties.Resources.Error_Clearing_Memory, ex.Message), ex);
                else log.Error(string.Format(Properties.Resources.Error_Clearing_Memory, ex.Message), ex);
            }
        }
    }
}
