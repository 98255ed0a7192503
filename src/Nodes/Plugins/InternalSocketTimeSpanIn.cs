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
                // Only the time of day is kept. For example, 1.5 days of ticks (1296000000000)
                // becomes 12:00:00. A negative value or one past DateTime.MaxValue throws, and the
                // throw is logged below.
                this.Value = new DateTime((long)value).TimeOfDay;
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
            // A tick count fits in a double exactly only up to 2^53, but a time of day stays well
            // under that.
            return this.Value.Ticks;
        }
    }
}
