/*
 * Keeps an int cell's value in memory and, when Update calls Exchange, copies it to or from the
 * first four bytes of the cell's eight-byte slot in the shared file.
 */
namespace ControlIO.Engine
{
    /// <summary>
    /// Int cell of the memory map.
    /// </summary>
    public sealed class MemoryInt : Memory
    {
        private int value;

        internal MemoryInt(MemoryType memoryType, int address)
            : base(memoryType, address)
        {
        }

        /// <summary>
        /// Value of the cell.
        /// </summary>
        public int Value
        {
            get { return value; }
            set
            {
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
                file.WriteInt(Cell, value);
            }
            else
            {
                // Reading assigns the field directly rather than through the setter, so a value
                // pulled from the file never sets ValueChanged.
                value = file.ReadInt(Cell);
            }
        }
    }
}
