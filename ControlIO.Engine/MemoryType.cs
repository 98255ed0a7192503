namespace ControlIO.Engine
{
    /// <summary>
    /// Area of the memory map: Input is written by the external application, Output is what this
    /// program reports, and Internal holds the program's own memories.
    /// </summary>
    public enum MemoryType
    {
        Input,
        Output,
        Internal
    }
}
