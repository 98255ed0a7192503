using ControlIO.Plugins;
using log4net;
using System;

namespace RG.ControlIO.Nodes.Plugins
{
    /// <summary>
    /// Wraps a plugin SocketDoubleInput. Socket must be set before Value is read or written.
    /// </summary>
    public class InternalSocketDoubleIn : InternalSocket
    {
        // Cache logger reference into static variable.
        static readonly ILog log = LogManager.GetLogger(typeof(InternalSocketDoubleIn));
        #region Properties

        public SocketDoubleInput Socket
        {
            get;
            set;
        }

        public double Value
        {
            get
            {
                return Socket.Value;
            }
            set
            {
                // Exact double comparison: NaN never equals itself, so writing NaN always reaches
                // the socket.
                if (Socket.Value != value)
                {
                    Socket.Value = value;
                }
            }
        }

        #endregion
        /// <summary>
        /// This method Write a double on the current Input socket. In this case the Input socket is 'SocketDoubleInput'.
        /// </summary>
        /// <param name="value">double value.</param>
        public override void WriteDouble(double value)
        {
            try
            {
                this.Value = value;
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, so a failed write leaves the old value in
                // place.
                log.Error(ex.Message);
            }
        }

        /// <summary>
        /// This method Read a double from the current Input socket. In this case the Input socket is 'SocketDoubleInput'.
        /// </summary>
        /// <returns>
        /// double value which represents the double value.
        /// </returns>
        public override double ReadDouble()
        {
            return this.Value;
        }
    }
}
