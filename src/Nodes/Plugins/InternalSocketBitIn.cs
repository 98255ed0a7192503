using ControlIO.Plugins;
using log4net;
using System;

namespace RG.ControlIO.Nodes.Plugins
{
    /// <summary>
    /// Wraps a plugin SocketBitInput. Socket must be set before Value is used, or Value throws.
    /// </summary>
    public class InternalSocketBitIn : InternalSocket
    {
        // Cache logger reference into static variable.
        static readonly ILog log = LogManager.GetLogger(typeof(InternalSocketBitIn));

        #region Properties

        public SocketBitInput Socket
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
                // Assigning only on a change keeps the plugin socket's setter from running when
                // the value is the same.
                if (Socket.Value != value)
                {
                    Socket.Value = value;
                }
            }
        }

        #endregion
        /// <summary>
        /// This method Write a bit on the current Input socket. In this case the Input socket is 'SocketBitInput'.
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
                // Errors are logged and swallowed, so the caller cannot tell that a write failed.
                log.Error(ex.Message);
            }
        }

        /// <summary>
        /// This method Read a bit from the current Input socket. In this case the Input socket is 'SocketBitInput'.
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
