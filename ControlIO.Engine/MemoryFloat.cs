/*
 * Keeps a float cell's value in memory and, when Update calls Exchange, copies it to or from the
 * shared file in four bytes of the cell's eight-byte slot.
 */
namespace ControlIO.Engine
{
    /// <summary>
    /// Float cell of the memory map.
    /// </summary>
    public sealed class MemoryFloat : Memory
    {
        private float value;

        internal MemoryFloat(MemoryType memoryType, int address)
            : base(memoryType, address)
        {
        }

        /// <summary>
        /// Value of the cell.
        /// </summary>
        public float Value
        {
            get { return value; }
            set
            {
                // NaN never equals itself, so setting NaN marks a change every time.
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
                file.WriteFloat(Cell, value);
            }
            else
            {
                value = file.ReadFloat(Cell);
            }
        }
    }
}
