namespace ControlIO.Engine
{
    /// <summary>
    /// Byte memory. The map has no byte area and makes none; the program only names the type.
    /// </summary>
    public sealed class MemoryByte
    {
        private MemoryByte()
        {
        }
    }

    /// <summary>
    /// Short memory. The map has no short area and makes none; the program only names the type.
    /// </summary>
    public sealed class MemoryShort
    {
        private MemoryShort()
        {
        }
    }

    /// <summary>
    /// Long memory. The map has no long area and makes none; the program only names the type.
    /// </summary>
    public sealed class MemoryLong
    {
        private MemoryLong()
        {
        }
    }

    /// <summary>
    /// Double memory. The map has no double area and makes none; the program only names the type.
    /// </summary>
    public sealed class MemoryDouble
    {
        private MemoryDouble()
        {
        }
    }

    /// <summary>
    /// String memory. The map has no string area and makes none; the program only names the type.
    /// </summary>
    public sealed class MemoryString
    {
        private MemoryString()
        {
        }
    }
}
