/*
 * Keeps a DateTime cell's value in memory and, when Update calls Exchange, copies it to or from
 * the shared file as ticks, so the DateTime's Kind does not survive the file.
 */
using System;

namespace ControlIO.Engine
{
    /// <summary>
    /// DateTime cell of the memory map.
    /// </summary>
    public sealed class MemoryDateTime : Memory
    {
        private DateTime value;

        internal MemoryDateTime(MemoryType memoryType, int address)
            : base(memoryType, address)
        {
        }

        /// <summary>
        /// Value of the cell.
        /// </summary>
        public DateTime Value
        {
            get { return value; }
            set
            {
                // DateTime equality compares ticks only, so a value that differs only in Kind
                // marks no change.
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
                file.WriteDateTime(Cell, value);
            }
            else
            {
                value = file.ReadDateTime(Cell);
            }
        }
    }
}
