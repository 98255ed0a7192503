/*
 * Starts a new, empty diagram. When the current one is unsaved, the user picks Save As, Don't Save
 * or Cancel. Only Don't Save, or a save that succeeds, goes on to Utils.ClearCurrentDiagram.
 */
using RG.ControlIO.CommonClasses;
using Northwoods.GoXam.Model;
using System;
using System.Windows;
using System.Windows.Input;
using WPFCustomMessageBox;

namespace RG.ControlIO.Commands
{
    public class NewApplicationCommand : System.Windows.Input.ICommand
    {
        private ControlIO _receiver;
        public NewApplicationCommand(ControlIO connectInstance)
        {
            _receiver = connectInstance;
        }

        private void propChanged_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            CanExecuteChanged(this, e);
        }
        public bool CanExecute(object parameter)
        {
            // Requires a receiver whose diagram has both a node source and a link source set.
            return (_receiver != null && _receiver.myDiagram.NodesSource != null && _receiver.myDiagram.LinksSource != null);
        }
        public event EventHandler CanExecuteChanged;
        public void Execute(object parameter)
        {
            var messageBoxResult = MessageBoxResult.None;
            // Execute stops silently unless the model is a GraphLinksModel with exactly these type
            // arguments; the cast result is used only for this check.
            var model = _receiver.myDiagram.Model as GraphLinksModel<GraphLinksModelNodeData<string>, string, string, BaseLinkData>;
            if (model == null) return;
            if (_receiver.globalBindingProperties.IsDiagramCurrentlySaved == false)
            {
                messageBoxResult = CustomMessageBox.ShowYesNoCancel(
                    string.Format(Properties.Resources.Save_Changes_Message, _receiver.globalBindingProperties.SavedFileName), "New Diagram", "Save As", "Don't Save", "Cancel");
                switch (messageBoxResult)
                {
                    case MessageBoxResult.No:
                        break;
                    // The "Save As" button maps to Yes and runs SaveDialogCommand. A cancelled or
                    // failed save leaves the diagram as it is.
                    case MessageBoxResult.Yes:
                        _receiver.SaveDialogCommand.Execute(null);
                        if (!_receiver.globalBindingProperties.IsDiagramCurrentlySaved) return;
                        break;
                    case MessageBoxResult.Cancel:
                        return;
                }
            }
            // Reached on Don't Save, after a successful save, or when the diagram was already
            // saved.
            Utils.ClearCurrentDiagram(_receiver);
        }
    }
}
