using Northwoods.GoXam.Model;
using RG.ControlIO.CommonClasses;
using RG.ControlIO.Global;
using RG.ControlIO.Nodes.Plugins;
using System;
using System.Reflection;

namespace RG.ControlIO
{
    /// <summary>
    /// Base of every diagram node: its ports, the values links read and write, the run once per
    /// cycle and the default values memory nodes write back on reset. Every virtual member has a
    /// harmless default, because after undo or redo every node is put in every global list.
    /// </summary>
    public class BaseNodeData : GraphLinksModelNodeData<string>
    {
        /// <summary>
        /// The main window the node belongs to.
        /// </summary>
        public ControlIO _receiver;

        /// <summary>
        /// The node kind, also the model's category and the value saved in files.
        /// </summary>
        public string NodeType { get; set; }

        public string NodeName { get; set; }

        private string _NodeDescription;
        public string NodeDescription
        {
            get { return _NodeDescription; }
            set
            {
                string old = _NodeDescription;
                if (old != value)
                {
                    _NodeDescription = value;
                    RaisePropertyChanged("NodeDescription", old, value);
                }
            }
        }

        private string _Title;
        /// <summary>
        /// The heading shown on the node; a node that sets none shows its NodeType.
        /// </summary>
        public virtual string Title
        {
            get { return _Title ?? NodeType; }
            set
            {
                string old = _Title;
                if (old != value)
                {
                    _Title = value;
                    RaisePropertyChanged("Title", old, value);
                }
            }
        }

        /// <summary>
        /// Ports in index order; the index of a port is its position here.
        /// </summary>
        public ItemChangeObservableCollection<InternalSocket> InputPorts { get; } = new ItemChangeObservableCollection<InternalSocket>();
        public ItemChangeObservableCollection<InternalSocket> OutputPorts { get; } = new ItemChangeObservableCollection<InternalSocket>();

        /// <summary>
        /// Set by Execute, cleared by the main window at the end of each cycle.
        /// </summary>
        public bool executedInCurrentProcessingCycle;

        /// <summary>
        /// Set by the nodes when a link writes into them.
        /// </summary>
        public bool hasInputs;

        /// <summary>
        /// Set when the node could not be loaded from a file; such nodes are dropped after the load.
        /// </summary>
        public bool loadingHasFailed;

        /// <summary>
        /// Values written back to memory on reset and release.
        /// </summary>
        protected bool defaultPortValueBool = GlobalConstants.defaultSocketValueBool;
        protected int defaultPortValueInt = GlobalConstants.defaultSocketValueInt;
        protected float defaultPortValueFloat = GlobalConstants.defaultSocketValueFloat;
        protected DateTime defaultPortValueDateTime = GlobalConstants.defaultSocketValueDateTime;
        protected TimeSpan defaultPortValueTimeSpan = GlobalConstants.defaultSocketValueTimeSpan;

        public BaseNodeData(ControlIO receiver)
        {
            _receiver = receiver;
        }

        #region Ports

        public void AddInputSocket(InternalSocket socket)
        {
            PreparePort(socket, "In", InputPorts.Count);
            InputPorts.Add(socket);
        }

        public void AddOutputSocket(InternalSocket socket)
        {
            PreparePort(socket, "Out", OutputPorts.Count);
            OutputPorts.Add(socket);
        }

        /// <summary>
        /// Gives the port its side, link kind and index, which make up its port id Side-Type-Index.
        /// Bits link to bits; every other kind crosses links as a double, so it is "Numeric". A
        /// wrapper without a plugin socket gets a new one, which holds the link state.
        /// </summary>
        private static void PreparePort(InternalSocket socket, string side, int index)
        {
            PropertyInfo typedSocket = socket.GetType().GetProperty("Socket");
            if (typedSocket.GetValue(socket, null) == null)
            {
                typedSocket.SetValue(socket, Activator.CreateInstance(typedSocket.PropertyType), null);
            }
            if (socket.BaseSocket == null)
            {
                socket.BaseSocket = (global::ControlIO.Plugins.Socket)typedSocket.GetValue(socket, null);
            }

            socket.Side = side;
            socket.Type = (socket is InternalSocketBitIn || socket is InternalSocketBitOut) ? "Bit" : "Numeric";
            socket.Index = index;
            socket.Color = GlobalVariables.NodeDefaultPortColor;
        }

        /// <summary>
        /// Marks an input port linked or unlinked and gives it the matching colour.
        /// </summary>
        public void SetIfInputSocketIsLinked(int index, bool isLinked)
        {
            InternalSocket port = InputPorts[index];
            port.IsLinked = isLinked;
            port.Color = isLinked ? GlobalVariables.NodeConnectedPortColor : GlobalVariables.NodeDefaultPortColor;
        }

        #endregion

        #region Values
        /// <summary>
        /// Nodes that have no such value return false, 0 or an empty string, and drop writes.
        /// </summary>
        public virtual bool ReadBit(int indexFrom) { return false; }
        public virtual double ReadDouble(int indexFrom) { return 0; }
        public virtual string ReadStr(int indexFrom) { return ""; }
        public virtual void WriteBit(bool value, int indexTo) { }
        public virtual void WriteDouble(double value, int indexTo) { }
        public virtual void WriteStr(string value, int indexTo) { }
        #endregion

        #region Cycle
        /// <summary>
        /// Runs the node once per cycle: a second call in the same cycle returns at once, so sources
        /// and plugins advance exactly once however often the window calls this. The flag is set
        /// after the hooks, so memory nodes still reload their value from the memory while they run.
        /// </summary>
        public virtual void Execute()
        {
            if (executedInCurrentProcessingCycle)
            {
                return;
            }

            UpdateInputsNodes();
            UpdateSourcesNodes();
            BeforeUpdatePluginsNodes();
            UpdatePluginsNodes();
            AfterUpdatePluginsNodes();
            UpdateOutputsAndMemoriesNodes();
            executedInCurrentProcessingCycle = true;
        }

        /// <summary>
        /// Per-kind steps of Execute; each kind overrides its own.
        /// </summary>
        public virtual void UpdateInputsNodes() { }
        public virtual void UpdateSourcesNodes() { }
        public virtual void BeforeUpdatePluginsNodes() { }
        public virtual void UpdatePluginsNodes() { }
        public virtual void AfterUpdatePluginsNodes() { }
        public virtual void UpdateOutputsAndMemoriesNodes() { }

        /// <summary>
        /// Called for every node when the diagram is reset.
        /// </summary>
        public virtual void ResetNode() { }

        /// <summary>
        /// Called when the node is deleted, and with true when the application closes.
        /// </summary>
        public virtual void ExitNode(bool isApplicationExit = false) { }
        #endregion
    }
}
