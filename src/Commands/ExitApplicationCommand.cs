/*
 * Shuts the application down on request. Execute marks the exit and offers to save an unsaved
 * diagram. ClearAppVariablesAndTerminatesApp then tells each node to exit, updates the memory map,
 * unhooks the name-changed handlers and empties the diagram inside a transaction with undo
 * recording off. It resets the file state and calls TerminatesApplication, which stops the main
 * timer and shuts WPF down with exit code -1. Cancel, or a save that leaves the diagram unsaved,
 * restores the exit flags and returns without clearing anything.
 */
using ControlIO.Engine;
using Northwoods.GoXam.Model;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows;
using static RG.ControlIO.ControlIO;
using WPFCustomMessageBox;

namespace RG.ControlIO.Commands
{
    public class ExitApplicationCommand : ICommand
    {
        public ExitApplicationCommand()
        {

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
            ControlIO _receiver = ControlIO.Instance;
            // A close already under way keeps its Closing state; any other entry is marked as
            // Exit.
            if (_receiver.exitEvent != ExitEvents.Closing)
            {
                _receiver.exitEvent = ExitEvents.Exit;
            }
            // Set to true before the save prompt; only the Cancel path puts it back to false.
            _receiver.enableExitingApp = true;

            MessageBoxResult messageBoxResult = MessageBoxResult.None;
            if (_receiver.globalBindingProperties.IsDiagramCurrentlySaved == false)
            {
                messageBoxResult = CustomMessageBox.ShowYesNoCancel(
                  string.Format(Properties.Resources.Save_Changes_Message, _receiver.globalBindingProperties.SavedFileName), "Save Diagram", "Save", "Don't Save", "Cancel");
                // Save runs the save dialog; a cancelled or failed save stops the exit as Cancel does.
                switch (messageBoxResult)
                {
                    case MessageBoxResult.No:
                        break;
                    case MessageBoxResult.Yes:
                        _receiver.SaveDialogCommand.Execute(null);
                        if (!_receiver.globalBindingProperties.IsDiagramCurrentlySaved) goto case MessageBoxResult.Cancel;
                        break;
                    case MessageBoxResult.Cancel:
                        // Cancel undoes both flags set above, so exitEvent becomes None even if it
                        // was Closing before.
                        _receiver.enableExitingApp = false;
                        _receiver.exitEvent = ExitEvents.None;
                        return;
                }
            }
            // Reached after Don't Save, after a successful save, or when the diagram was already
            // saved.
            ClearAppVariablesAndTerminatesApp(_receiver);
        }

        private void TerminatesApplication(ControlIO _receiver)
        {
            try
            {
                _receiver.mainTimer.Stop();
                // Shutdown is requested with exit code -1; any exception from stopping the timer
                // or shutting down is logged with the resource message.
                Application.Current.Shutdown(-1);
            }
            catch (Exception ex)
            {
                _receiver.WriteLoggerError(Properties.Resources.ExitApplicationCommand_TerminatesApplication, ex);
            }
        }

        private void ClearAppVariablesAndTerminatesApp(ControlIO _receiver)
        {
            try
            {
                // The current SkipsUndoManager value is kept so it can be restored after the
                // clear, which keeps the teardown out of the undo history.
                bool saveSkipsUndoManager = _receiver.myDiagram.Model.SkipsUndoManager;
                _receiver.myDiagram.Model.SkipsUndoManager = true;//skip undomanager

                foreach (BaseNodeData node in _receiver.myDiagram.NodesSource)
                {
                    // ExitNode(true) runs on every node before the memory map update and before
                    // the node collection is replaced.
                    node.ExitNode(true);
                }
                // after nodes had been saved update input memory stages, may cause memory to be loss
                MemoryMap.Instance.Update();

                // The three name-changed handlers are detached from the MemoryMap singleton before
                // the diagram's collections are replaced.
                MemoryMap.Instance.InputsNameChanged -= _receiver.Instance_InputsNameChanged;
                MemoryMap.Instance.OutputsNameChanged -= _receiver.Instance_OutputsNameChanged;
                MemoryMap.Instance.MemoriesNameChanged -= _receiver.Instance_MemoriesNameChanged;

                _receiver.mainTimer.Stop();
                // Both collection replacements are committed as a single transaction named Clear.
                _receiver.myDiagram.StartTransaction("Clear");

                _receiver.myDiagram.Model.NodesSource = new ObservableCollection<BaseNodeData>();
                _receiver.myDiagram.LinksSource = new ObservableCollection<BaseLinkData>();

                _receiver.myDiagram.CommitTransaction("Clear");

                _receiver.myDiagram.Model.SkipsUndoManager = saveSkipsUndoManager;
                // The file state goes back to the default name with no saved path and is marked
                // unsaved.
                _receiver.globalBindingProperties.DiagramFileNameWithPath = _receiver.defaultSaveFileName;
                _receiver.globalBindingProperties.SavedFilePath = null;
                _receiver.globalBindingProperties.IsDiagramCurrentlySaved = false;

                // Runs only if the whole teardown succeeded; an exception above skips it and is
                // only logged.
                TerminatesApplication(_receiver);

            }
            catch (Exception ex)
            {
                _receiver.WriteLoggerError(Properties.Resources.ExitApplicationCommand_ClearAppVariablesAndTerminatesApp, ex);
            }
        }
    }
}
