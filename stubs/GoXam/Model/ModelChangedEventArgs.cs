// Stand-in for the diagram library's change notice of model data: a property change that carries
// its old and new values, so the model can undo and redo it.
using System.ComponentModel;

namespace Northwoods.GoXam.Model
{
    /// <summary>
    /// A property change of a node or link data object with both values.
    /// </summary>
    internal class ModelChangedEventArgs : PropertyChangedEventArgs
    {
        public ModelChangedEventArgs(string propertyName, object oldValue, object newValue)
            : base(propertyName)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }
    }
}
