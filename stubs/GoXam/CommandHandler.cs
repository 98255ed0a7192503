// Stand-in for the diagram library's command handler: the diagram's commands (undo, redo, copy,
// cut, paste, select all, delete, print and zoom) as virtual methods and ICommand properties that
// call them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace Northwoods.GoXam
{
    /// <summary>
    /// Runs the diagram's commands. Each ICommand property calls the matching virtual method, so an
    /// override runs from the menu as well. The stand-in keeps no clipboard of its own: Copy and
    /// Paste do nothing here, and Cut is Copy followed by Delete.
    /// </summary>
    public class CommandHandler
    {
        private const double ZoomFactor = 1.25;

        public CommandHandler()
        {
            PrintCommand = new HandlerCommand(Print, () => Diagram != null);
            UndoCommand = new HandlerCommand(Undo, CanUndo);
            RedoCommand = new HandlerCommand(Redo, CanRedo);
            CopyCommand = new HandlerCommand(Copy, HasSelection);
            CutCommand = new HandlerCommand(Cut, HasSelection);
            PasteCommand = new HandlerCommand(Paste, () => Diagram != null);
            SelectAllCommand = new HandlerCommand(SelectAll, () => Diagram != null);
            IncreaseZoomCommand = new HandlerCommand(IncreaseZoom, () => Diagram != null);
            DecreaseZoomCommand = new HandlerCommand(DecreaseZoom, () => Diagram != null);
            ZoomCommand = new HandlerCommand(Zoom, () => Diagram != null);
        }

        public Diagram Diagram { get; internal set; }

        public ICommand PrintCommand { get; private set; }

        public ICommand UndoCommand { get; private set; }

        public ICommand RedoCommand { get; private set; }

        public ICommand CopyCommand { get; private set; }

        public ICommand CutCommand { get; private set; }

        public ICommand PasteCommand { get; private set; }

        public ICommand SelectAllCommand { get; private set; }

        /// <summary>
        /// Zooms in by a step, within the panel's MaximumScale.
        /// </summary>
        public ICommand IncreaseZoomCommand { get; private set; }

        /// <summary>
        /// Zooms out by a step, within the panel's MinimumScale.
        /// </summary>
        public ICommand DecreaseZoomCommand { get; private set; }

        /// <summary>
        /// Goes back to scale 1.
        /// </summary>
        public ICommand ZoomCommand { get; private set; }

        public virtual void Copy()
        {
        }

        public virtual void Cut()
        {
            Copy();
            Delete();
        }

        public virtual void Paste()
        {
        }

        /// <summary>
        /// Reverts the model's last transaction; harmless when there is none.
        /// </summary>
        public virtual void Undo()
        {
            Diagram.Model.Undo();
        }

        public virtual void Redo()
        {
            Diagram.Model.Redo();
        }

        public virtual bool CanUndo()
        {
            return Diagram != null && Diagram.Model != null && Diagram.Model.CanUndo;
        }

        public virtual bool CanRedo()
        {
            return Diagram != null && Diagram.Model != null && Diagram.Model.CanRedo;
        }

        /// <summary>
        /// Selects every node.
        /// </summary>
        internal void SelectAll()
        {
            foreach (Node node in Diagram.Nodes)
            {
                node.IsSelected = true;
            }
        }

        /// <summary>
        /// In one transaction: raises SelectionDeleting, removes the selected links and nodes (with
        /// the links of those nodes) from the model, raises SelectionDeleted, then commits.
        /// </summary>
        internal void Delete()
        {
            Diagram diagram = Diagram;
            if (diagram.Model == null || !diagram.Model.Modifiable || diagram.SelectedParts.Count == 0)
            {
                return;
            }
            diagram.StartTransaction("Delete");
            try
            {
                diagram.RaiseSelectionDeleting();
                List<Part> parts = diagram.SelectedParts.ToList();
                foreach (Link link in parts.OfType<Link>())
                {
                    diagram.Model.RemoveLinkData(link.Data);
                }
                foreach (Node node in parts.OfType<Node>())
                {
                    diagram.Model.RemoveNodeData(node.Data);
                }
                diagram.RaiseSelectionDeleted();
            }
            finally
            {
                diagram.CommitTransaction("Delete");
            }
        }

        /// <summary>
        /// Prints the diagram's view after the print dialog.
        /// </summary>
        private void Print()
        {
            PrintDialog dialog = new PrintDialog();
            if (dialog.ShowDialog() == true)
            {
                dialog.PrintVisual(Diagram.Panel, "Diagram");
            }
        }

        private void IncreaseZoom()
        {
            Diagram.Panel.Scale *= ZoomFactor;
        }

        private void DecreaseZoom()
        {
            Diagram.Panel.Scale /= ZoomFactor;
        }

        private void Zoom()
        {
            Diagram.Panel.Scale = 1;
        }

        private bool HasSelection()
        {
            return Diagram != null && Diagram.SelectedParts.Count > 0;
        }

        /// <summary>
        /// A command that calls a handler method; the parameter is not used.
        /// </summary>
        private class HandlerCommand : ICommand
        {
            private readonly Action execute;
            private readonly Func<bool> canExecute;

            public HandlerCommand(Action execute, Func<bool> canExecute)
            {
                this.execute = execute;
                this.canExecute = canExecute;
            }

            public event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            public bool CanExecute(object parameter)
            {
                return canExecute();
            }

            public void Execute(object parameter)
            {
                execute();
            }
        }
    }
}
