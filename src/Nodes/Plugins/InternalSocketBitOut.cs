using ControlIO.Plugins;
using log4net;
using System;

namespace RG.ControlIO.Nodes.Plugins
{
    /// <summary>
    /// Wraps a plugin SocketBitOutput. The node reads it each cycle to colour the port.
    /// </summary>
    public class InternalSocketBitOut : InternalSocket
    {
        // Cache logger reference into static variable.
        static readonly ILog log = LogManager.GetLogger(typeof(InternalSocketBitOut));

        #region Properties

        public SocketBitOutput Socket
        {
            get;
            set;
        }

        public bool Value
        {
            get
            {
                return Socket.Value;
            }
            set
            {
                // Assigning only on a change keeps the plugin socket's setter from running on
                // repeated writes.
                if (Socket.Value != value)
                {
                    Socket.Value = value;
                }
            }
        }

        #endregion
        /// <summary>
        /// This method Write a bit on the current Output socket. In this case the Output socket is 'SocketBitOutput'.
        /// </summary>
        /// <param name="value">bit value.</param>
        public override void WriteBit(bool value)
        {
            try
            {
                this.Value = value;

            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a bad write leaves the previous bit.
                log.Error(ex.Message);
            }
        }

        /// <summary>
        /// This method Read a bit from the current Output socket. In this case the Output socket is 'SocketBitOutput'.
        /// </summary>
        /// <returns>
        /// Boolean value which represents the digital value.
        /// </returns>
        public override bool ReadBit()
        {
            return this.Value;
        }
    }
}
