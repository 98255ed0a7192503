using System;

namespace ControlIO.Plugins
{
    /// <summary>
    /// A plugin node's port as the plugin sees it.
    /// </summary>
    public class Socket
    {
        /// <summary>
        /// Set by the host while a link ends at this socket.
        /// </summary>
        public bool IsLinked { get; set; }

        /// <summary>
        /// Text shown beside the port.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Colour of the label as a WPF colour string, e.g. "#FF000000" or "Red".
        /// </summary>
        public string LabelColor { get; set; } = "#FF000000";
    }

    /// <summary>
    /// Bit input, written by the host.
    /// </summary>
    public class SocketBitInput : Socket
    {
        public bool Value { get; set; }
    }

    /// <summary>
    /// Bit output, read by the host.
    /// </summary>
    public class SocketBitOutput : Socket
    {
        public bool Value { get; set; }
    }

    /// <summary>
    /// Integer input, written by the host.
    /// </summary>
    public class SocketIntInput : Socket
    {
        public int Value { get; set; }
    }

    /// <summary>
    /// Integer output, read by the host.
    /// </summary>
    public class SocketIntOutput : Socket
    {
        public int Value { get; set; }
    }

    /// <summary>
    /// Float input, written by the host.
    /// </summary>
    public class SocketFloatInput : Socket
    {
        public float Value { get; set; }
    }

    /// <summary>
    /// Float output, read by the host.
    /// </summary>
    public class SocketFloatOutput : Socket
    {
        public float Value { get; set; }
    }

    /// <summary>
    /// Double input, written by the host.
    /// </summary>
    public class SocketDoubleInput : Socket
    {
        public double Value { get; set; }
    }

    /// <summary>
    /// Double output, read by the host.
    /// </summary>
    public class SocketDoubleOutput : Socket
    {
        public double Value { get; set; }
    }

    /// <summary>
    /// DateTime input, written by the host.
    /// </summary>
    public class SocketDateTimeInput : Socket
    {
        public DateTime Value { get; set; }
    }

    /// <summary>
    /// DateTime output, read by the host.
    /// </summary>
    public class SocketDateTimeOutput : Socket
    {
        public DateTime Value { get; set; }
    }

    /// <summary>
    /// TimeSpan input, written by the host.
    /// </summary>
    public class SocketTimeSpanInput : Socket
    {
        public TimeSpan Value { get; set; }
    }

    /// <summary>
    /// TimeSpan output, read by the host.
    /// </summary>
    public class SocketTimeSpanOutput : Socket
    {
        public TimeSpan Value { get; set; }
    }
}
