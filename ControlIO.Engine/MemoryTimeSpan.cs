/*
 * Keeps a TimeSpan cell's value in memory and, when Update calls Exchange, copies it to or from
 * the shared file as its 64-bit tick count, filling the cell's whole eight-byte slot.
 */
using System;

namespace ControlIO.Engine
{
    /// <summary>
    /// TimeSpan cell of the memory map.
    /// </summary>
    public sealed class MemoryTimeSpan : Memory
    {
        private TimeSpan value;

        internal MemoryTimeSpan(MemoryType memoryType, int address)
            : base(memoryType, address)
        {
        }

        /// <summary>
        /// Value of the cell.
        /// </summary>
        public TimeSpan Value
        {
            get { return value; }
            set
            {
                // Only a real change sets ValueChanged, and Update clears the flag after each
                // Exchange.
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
                file.WriteTimeSpan(Cell, value);
            }
            else
            {
                value = file.ReadTimeSpan(Cell);
            }
        }
    }
}
