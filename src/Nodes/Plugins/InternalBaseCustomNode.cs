using ControlIO.Plugins;
using RG.ControlIO.Global;
using RG.ControlIO.Properties;
using RG.ControlIO.Types;
using System;

namespace RG.ControlIO.Nodes.Plugins
{
    /// <summary>
    /// Common part of the sync and async plugin nodes: sets the plugin up, turns its sockets into
    /// ports, and keeps the fault state and the node colours.
    /// </summary>
    public class InternalBaseCustomNode : BaseNodeData
    {
        /// <summary>
        /// Set when a plugin call throws; the node then skips the plugin's calls.
        /// </summary>
        public bool isOnFaultStatus;

        /// <summary>
        /// Number of this node among the nodes of the same plugin, counted from 1.
        /// </summary>
        public int instanceNumber;

        /// <summary>
        /// What the loader found about the plugin class, set by InitializePluginNode.
        /// </summary>
        private PluginInfo pluginInfo;

        private string _BorderColor;
        public string BorderColor
        {
            get { return _BorderColor; }
            set
            {
                string old = _BorderColor;
                if (old != value)
                {
                    _BorderColor = value;
                    RaisePropertyChanged("BorderColor", old, value);
                }
            }
        }

        /// <summary>
        /// The border colour of a node with no fault or warning.
        /// </summary>
        public string NodeColor { get; set; }

        public InternalBaseCustomNode(ControlIO receiver) : base(receiver)
        {
        }

        /// <summary>
        /// Sets the plugin up and builds one port per plugin socket, in the plugin's order. Called
        /// again after ClearSockets, it rebuilds the ports from scratch; the instance number is
        /// taken only once. A throwing Initialize puts the node in fault status.
        /// </summary>
        public void InitializePluginNode(BaseCustomNode customNode)
        {
            pluginInfo = GlobalVariables.pluginsList[customNode.GetPluginClassFull()];
            if (instanceNumber == 0)
            {
                instanceNumber = ++pluginInfo.InstancesCounter;
            }

            try
            {
                customNode.Initialize();
            }
            catch (Exception ex)
            {
                SetNodeToFaultStatus(ex, String.Format(Resources.Error_Plugins_Initialize, ex.Message));
            }

            InputPorts.Clear();
            OutputPorts.Clear();
            foreach (Socket socket in customNode.Inputs)
            {
                AddInputSocket(WrapSocket(socket));
            }
            foreach (Socket socket in customNode.Outputs)
            {
                AddOutputSocket(WrapSocket(socket));
            }

            NodeName = pluginInfo.NodeNameAttrib;
            Title = pluginInfo.NodeNameAttrib;
            NodeDescription = customNode.Description;
            NodeColor = GlobalVariables.DefaultCustomNodeColor;
            BorderColor = NodeColor;
        }

        /// <summary>
        /// Wraps a plugin socket in the port class of its kind and copies its label.
        /// </summary>
        private static InternalSocket WrapSocket(Socket socket)
        {
            InternalSocket port;
            switch (socket)
            {
                case SocketBitInput s: port = new InternalSocketBitIn { Socket = s }; break;
                case SocketBitOutput s: port = new InternalSocketBitOut { Socket = s }; break;
                case SocketIntInput s: port = new InternalSocketIntIn { Socket = s }; break;
                case SocketIntOutput s: port = new InternalSocketIntOut { Socket = s }; break;
                case SocketFloatInput s: port = new InternalSocketFloatIn { Socket = s }; break;
                case SocketFloatOutput s: port = new InternalSocketFloatOut { Socket = s }; break;
                case SocketDoubleInput s: port = new InternalSocketDoubleIn { Socket = s }; break;
                case SocketDoubleOutput s: port = new InternalSocketDoubleOut { Socket = s }; break;
                case SocketDateTimeInput s: port = new InternalSocketDateTimeIn { Socket = s }; break;
                case SocketDateTimeOutput s: port = new InternalSocketDateTimeOut { Socket = s }; break;
                case SocketTimeSpanInput s: port = new InternalSocketTimeSpanIn { Socket = s }; break;
                case SocketTimeSpanOutput s: port = new InternalSocketTimeSpanOut { Socket = s }; break;
                default: throw new ArgumentException(socket.GetType().FullName);
            }
            port.BaseSocket = socket;
            port.UpdateAppearance();
            return port;
        }

        /// <summary>
        /// Puts the node in fault status and logs the message with the exception.
        /// </summary>
        public void SetNodeToFaultStatus(Exception ex, string message)
        {
            isOnFaultStatus = true;
            _receiver.WriteLoggerError(message, ex);
        }

        /// <summary>
        /// Turns a saved node ID into the full class name GetCustomNode expects: an ID that names a
        /// registered class of the assembly, by full or short name, gives that class's full name.
        /// Any other ID comes back unchanged.
        /// </summary>
        public string GetNodeFullName(string assemblyName, string nodeID)
        {
            foreach (var plugin in GlobalVariables.pluginsList)
            {
                if (string.Equals(plugin.Value.AssemblyFileName, assemblyName, StringComparison.OrdinalIgnoreCase) &&
                    (string.Equals(plugin.Key, nodeID, StringComparison.OrdinalIgnoreCase) ||
                     string.Equals(plugin.Value.ClassName, nodeID, StringComparison.OrdinalIgnoreCase)))
                {
                    return plugin.Key;
                }
            }
            return nodeID;
        }

        /// <summary>
        /// Fills the custom-node panel of the main window with the selected node's documentation.
        /// </summary>
        public void DefineCustomNodeNodeProperties(InternalBaseCustomNode node)
        {
            _receiver.CustomNodeDocumentationHtml.Text = node.pluginInfo?.Documentation;
        }
    }
}
