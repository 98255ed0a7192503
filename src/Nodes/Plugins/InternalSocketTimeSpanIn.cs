using ControlIO.Plugins;
using log4net;
using System;

namespace RG.ControlIO.Nodes.Plugins
{
    /// <summary>
    /// Wraps a plugin SocketTimeSpanInput. Values cross the double interface as ticks.
    /// </summary>
    class InternalSocketTimeSpanIn : InternalSocket
    {
        // Cache logger reference into static variable.
        static readonly ILog log = LogManager.GetLogger(typeof(InternalSocketTimeSpanIn));

        #region Properties

        public SocketTimeSpanInput Socket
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
        /// This method Write a double on the current Input socket. In this case the Input socket is 'SocketTimeSpanInput'.
        /// </summary>
        /// <param name="value">double value.</param>
        public override void WriteDouble(double value)
        {
            try
            {
                // The ticks are taken whole, so 1.5 days of ticks (1296000000000) stays 1.12:00:00
                // and a negative span stays negative.
                this.Value = new TimeSpan((long)value);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
        }

        /// <summary>
        /// This method Read a double from the current Input socket. In this case the Input socket is 'SocketTimeSpanInput'.
        /// </summary>
        /// <returns>
        /// double value which represents the time span ticks.
        /// </returns>
        public override double ReadDouble()
        {
            // A tick count fits in a double exactly only up to 2^53, about 28 years.
            return this.Value.Ticks;
        }
    }
}
