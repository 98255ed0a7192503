// Stand-in for the diagram library's model base: the non-generic face of a model (sources, adding
// nodes, undo settings), nested transactions and the undo manager that records them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;

namespace Northwoods.GoXam.Model
{
    /// <summary>
    /// Kinds of change a model reports to the diagram that shows it.
    /// </summary>
    internal enum ModelChange
    {
        NodeAdded,
        NodeRemoved,
        LinkAdded,
        LinkRemoved,
        LinkChanged,
        Reset
    }

    /// <summary>
    /// Base of the models a Diagram shows. Changes made inside a transaction are recorded while
    /// HasUndoManager is true and SkipsUndoManager is false; the outermost commit closes one undo
    /// unit. Changes made outside any transaction are not recorded.
    /// </summary>
    public abstract class DiagramModel
    {
        private int transactionLevel;
        private List<KeyValuePair<Action, Action>> currentEdit = new List<KeyValuePair<Action, Action>>();
        private readonly List<List<KeyValuePair<Action, Action>>> undoUnits = new List<List<KeyValuePair<Action, Action>>>();
        // Units below this index can be undone, the rest redone.
        private int undoIndex;
        private bool undoingOrRedoing;

        /// <summary>
        /// Whether the user may change the model through the diagram (link, move, delete).
        /// </summary>
        public bool Modifiable { get; set; }

        public bool HasUndoManager { get; set; }

        /// <summary>
        /// While true, changes are not recorded for undo.
        /// </summary>
        public bool SkipsUndoManager { get; set; }

        /// <summary>
        /// Name of the node data property that holds the node's category (its template key).
        /// Empty means the data's Category.
        /// </summary>
        public string NodeCategoryPath { get; set; }

        /// <summary>
        /// The node data collection. Setting it replaces every node and clears the undo history.
        /// </summary>
        public abstract IEnumerable NodesSource { get; set; }

        /// <summary>
        /// The link data collection. Setting it replaces every link and clears the undo history.
        /// </summary>
        public abstract IEnumerable LinksSource { get; set; }

        /// <summary>
        /// Adds a node data object, giving it a unique key when needed.
        /// </summary>
        public abstract void AddNode(object nodedata);

        internal event Action<ModelChange, object> Changed;

        internal bool CanUndo
        {
            get { return undoIndex > 0; }
        }

        internal bool CanRedo
        {
            get { return undoIndex < undoUnits.Count; }
        }

        internal void StartTransaction()
        {
            transactionLevel++;
        }

        internal void CommitTransaction()
        {
            if (transactionLevel == 0)
            {
                return;
            }
            transactionLevel--;
            if (transactionLevel == 0 && currentEdit.Count > 0)
            {
                undoUnits.RemoveRange(undoIndex, undoUnits.Count - undoIndex);
                undoUnits.Add(currentEdit);
                undoIndex = undoUnits.Count;
                currentEdit = new List<KeyValuePair<Action, Action>>();
            }
        }

        /// <summary>
        /// Reverts the last committed unit; nothing happens when there is none.
        /// </summary>
        internal void Undo()
        {
            if (!CanUndo)
            {
                return;
            }
            List<KeyValuePair<Action, Action>> unit = undoUnits[--undoIndex];
            undoingOrRedoing = true;
            try
            {
                for (int i = unit.Count - 1; i >= 0; i--)
                {
                    unit[i].Key();
                }
            }
            finally
            {
                undoingOrRedoing = false;
            }
        }

        /// <summary>
        /// Applies again the last undone unit; nothing happens when there is none.
        /// </summary>
        internal void Redo()
        {
            if (!CanRedo)
            {
                return;
            }
            List<KeyValuePair<Action, Action>> unit = undoUnits[undoIndex++];
            undoingOrRedoing = true;
            try
            {
                foreach (KeyValuePair<Action, Action> step in unit)
                {
                    step.Value();
                }
            }
            finally
            {
                undoingOrRedoing = false;
            }
        }

        internal abstract object FindNodeForKey(object key);

        internal abstract string GetCategory(object nodedata);

        internal abstract Point GetLocation(object nodedata);

        internal abstract void SetLocation(object nodedata, Point location);

        /// <summary>
        /// The node data at one end of a link, and that end's port id.
        /// </summary>
        internal abstract object GetLinkEnd(object linkdata, bool from, out string portId);

        internal abstract IEnumerable<object> GetLinks(object nodedata, bool into, bool outOf);

        /// <summary>
        /// Adds a new link data object between the two node data objects and their ports.
        /// </summary>
        internal abstract object AddLinkBetween(object fromdata, string fromPortId, object todata, string toPortId);

        /// <summary>
        /// Moves one end of a link to another node and port.
        /// </summary>
        internal abstract void Relink(object linkdata, bool from, object nodedata, string portId);

        internal abstract void RemoveNodeData(object nodedata);

        internal abstract void RemoveLinkData(object linkdata);

        internal void ClearUndoHistory()
        {
            undoUnits.Clear();
            undoIndex = 0;
            currentEdit.Clear();
        }

        /// <summary>
        /// Keeps an undo step in the open transaction, unless undo is off or skipped, no
        /// transaction is open, or the step comes from an undo or redo.
        /// </summary>
        internal void Record(Action undo, Action redo)
        {
            if (HasUndoManager && !SkipsUndoManager && !undoingOrRedoing && transactionLevel > 0)
            {
                currentEdit.Add(new KeyValuePair<Action, Action>(undo, redo));
            }
        }

        internal void RaiseChanged(ModelChange change, object data)
        {
            Action<ModelChange, object> handler = Changed;
            if (handler != null)
            {
                handler(change, data);
            }
        }

        /// <summary>
        /// The most derived property of that name, so a property hidden with new is not ambiguous.
        /// </summary>
        internal static PropertyInfo FindProperty(object data, string name)
        {
            for (Type t = data.GetType(); t != null; t = t.BaseType)
            {
                PropertyInfo p = t.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null)
                {
                    return p;
                }
            }
            return null;
        }

        internal static object ReadProperty(object data, string name)
        {
            PropertyInfo p = FindProperty(data, name);
            return p != null ? p.GetValue(data, null) : null;
        }

        /// <summary>
        /// Sets a data property by name (undo and redo of recorded changes); a property without a
        /// setter is left alone.
        /// </summary>
        internal static void WriteProperty(object data, string name, object value)
        {
            PropertyInfo p = FindProperty(data, name);
            if (p == null || !p.CanWrite)
            {
                return;
            }
            if (value != null && !p.PropertyType.IsInstanceOfType(value))
            {
                value = Convert.ChangeType(value, p.PropertyType);
            }
            p.SetValue(data, value, null);
        }
    }
}
