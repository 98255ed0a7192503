namespace RG.ControlIO.Interfaces
{
    /// <summary>
    /// A node bound to one address of the memory map.
    /// </summary>
    public interface IMemoryMap
    {
        int Address { get; }
    }
}
