using ControlIO.Plugins;
using log4net;
using System;

namespace RG.ControlIO.Nodes.Plugins
{
    /// <summary>
    /// Wraps a plugin SocketTimeSpanOutput. Values cross the double interface as ticks.
    /// </summary>
    class InternalSocketTimeSpanOut : InternalSocket
    {
        // Cache logger reference into static variable.
        static readonly ILog log = LogManager.GetLogger(typeof(InternalSocketTimeSpanOut));

        #region Properties

        public SocketTimeSpanOutput Socket
        {
            get;
            set;
        }

        public TimeSpan Value
        {
            get
            {
                return Socket.Value;
            }
            set
            {
                if (Socket.Value != value)
                {
                    Socket.Value = value;
                }
            }
        }

        #endregion
        /// <summary>
        /// This method Write a double on the current Output socket. In this case the Output socket is 'SocketTimeSpanOutput'.
        /// </summary>
        /// <param name="value">double value.</param>
        public override void WriteDouble(double value)
        {
            try
            {
                // The ticks are taken whole, so whole days and negative spans are kept.
                this.Value = new TimeSpan((long)value);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
        }

        /// <summary>
        /// This method Read a double from the current Output socket. In this case the Output socket is 'SocketTimeSpanOutput'.
        /// </summary>
        /// <returns>
        /// double value which represents the time span ticks.
        /// </returns>
        public override double ReadDouble()
        {
            // The value is returned as ticks, the same unit WriteDouble accepts.
            return this.Value.Ticks;
        }
    }
}
