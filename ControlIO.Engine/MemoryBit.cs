/*
 * Keeps a bit cell's value in memory and, when Update calls Exchange, copies it to or from the
 * cell's slot in the shared file as a single byte.
 */
namespace ControlIO.Engine
{
    /// <summary>
    /// Bit cell of the memory map.
    /// </summary>
    public sealed class MemoryBit : Memory
    {
        private bool value;

        internal MemoryBit(MemoryType memoryType, int address)
            : base(memoryType, address)
        {
        }

        /// <summary>
        /// Value of the cell.
        /// </summary>
        public bool Value
        {
            get { return value; }
            set
            {
                // Assigning an equal value leaves ValueChanged unset, so Update keeps reading an
                // Input bit from the file.
                if (this.value != value)
                {
                    this.value = value;
                    ValueChanged = true;
                }
            }
        }

        internal override void Exchange(MemoryMapLayout file, bool push)
        {
            if (push)
            {
                file.WriteBit(Cell, value);
            }
            else
            {
                value = file.ReadBit(Cell);
            }
        }
    }
}
