using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ControlIO.Plugins
{
    /// <summary>
    /// Common base of every plugin node. A plugin declares its sockets in Initialize, and the host
    /// reads them from Inputs and Outputs to build the node's ports.
    /// </summary>
    public abstract class BaseCustomNode
    {
        private readonly List<Socket> inputs = new List<Socket>();
        private readonly List<Socket> outputs = new List<Socket>();

        protected BaseCustomNode()
        {
            Inputs = inputs.AsReadOnly();
            Outputs = outputs.AsReadOnly();
        }

        /// <summary>
        /// Input sockets in the order the plugin added them; the position is the port index.
        /// </summary>
        public ReadOnlyCollection<Socket> Inputs { get; }

        /// <summary>
        /// Output sockets in the order the plugin added them; the position is the port index.
        /// </summary>
        public ReadOnlyCollection<Socket> Outputs { get; }

        /// <summary>
        /// Node description, set by the host from the diagram.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Milliseconds since the host started, set by the host before each update.
        /// </summary>
        public long ElapsedTimeSinceStart { get; set; }

        /// <summary>
        /// Time factor of the external application, or 1 when timers are not synced.
        /// </summary>
        public float ExternalTimeScale { get; set; }

        /// <summary>
        /// Set by the plugin to show the node in the error colour.
        /// </summary>
        public bool MarkNodeError { get; set; }

        /// <summary>
        /// Set by the plugin to show the node in the warning colour.
        /// </summary>
        public bool MarkNodeWarning { get; set; }

        /// <summary>
        /// Adds an input socket; called by the plugin in Initialize.
        /// </summary>
        /// <returns>The socket passed in.</returns>
        protected T AddInput<T>(T socket) where T : Socket
        {
            inputs.Add(socket);
            return socket;
        }

        /// <summary>
        /// Adds an output socket; called by the plugin in Initialize.
        /// </summary>
        /// <returns>The socket passed in.</returns>
        protected T AddOutput<T>(T socket) where T : Socket
        {
            outputs.Add(socket);
            return socket;
        }

        /// <summary>
        /// Empties both socket lists, so that the next Initialize declares one set of sockets.
        /// </summary>
        public void ClearSockets()
        {
            inputs.Clear();
            outputs.Clear();
        }

        /// <summary>
        /// Declares the sockets and sets up the plugin. Called by the host when the node is made.
        /// </summary>
        public virtual void Initialize() { }

        /// <summary>
        /// Called by the host every main cycle with the last cycle's duration in ms.
        /// </summary>
        public virtual void Update(long elapsedMilliseconds) { }

        /// <summary>
        /// Called by the host when the diagram is reset.
        /// </summary>
        public virtual void Reset() { }

        /// <summary>
        /// Called by the host when the node is deleted or the application closes.
        /// </summary>
        public virtual void Destroy() { }

        /// <summary>
        /// Full class name with namespace; the key the host finds the plugin class by.
        /// </summary>
        public override string ToString()
        {
            return GetType().FullName;
        }

        /// <summary>
        /// Full class name with namespace, e.g. "A.B.OnDelay".
        /// </summary>
        public string GetPluginClassFull()
        {
            return GetType().FullName;
        }

        /// <summary>
        /// Class name without namespace: the text after the last '.', e.g. "OnDelay".
        /// </summary>
        public string GetPluginClassName()
        {
            string fullName = GetType().FullName;
            return fullName.Substring(fullName.LastIndexOf('.') + 1);
        }

        /// <summary>
        /// Simple name of the assembly that holds the plugin class.
        /// </summary>
        public string GetAssemblyFileName()
        {
            return GetType().Assembly.GetName().Name;
        }
    }
}
