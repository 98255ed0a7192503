using System;
using System.Collections.Generic;

namespace ControlIO.Engine
{
    /// <summary>
    /// Handler of the memory map's name-changed events.
    /// </summary>
    public delegate void MemoriesChangedEventHandler(MemoryMap sender, MemoriesChangedEventArgs value);

    /// <summary>
    /// The memories of one area whose names the external application changed, by type. Every
    /// collection is there, empty when no memory of its type changed.
    /// </summary>
    public class MemoriesChangedEventArgs : EventArgs
    {
        private readonly List<MemoryBit> bits = new List<MemoryBit>();
        private readonly List<MemoryInt> ints = new List<MemoryInt>();
        private readonly List<MemoryFloat> floats = new List<MemoryFloat>();
        private readonly List<MemoryDateTime> dateTimes = new List<MemoryDateTime>();
        private readonly List<MemoryTimeSpan> timeSpans = new List<MemoryTimeSpan>();

        internal MemoriesChangedEventArgs()
        {
        }

        /// <summary>
        /// Renamed bit memories.
        /// </summary>
        public IEnumerable<MemoryBit> MemoriesBit
        {
            get { return bits; }
        }

        /// <summary>
        /// Renamed int memories.
        /// </summary>
        public IEnumerable<MemoryInt> MemoriesInt
        {
            get { return ints; }
        }

        /// <summary>
        /// Renamed float memories.
        /// </summary>
        public IEnumerable<MemoryFloat> MemoriesFloat
        {
            get { return floats; }
        }

        /// <summary>
        /// Renamed DateTime memories.
        /// </summary>
        public IEnumerable<MemoryDateTime> MemoriesDateTime
        {
            get { return dateTimes; }
        }

        /// <summary>
        /// Renamed TimeSpan memories.
        /// </summary>
        public IEnumerable<MemoryTimeSpan> MemoriesTimeSpan
        {
            get { return timeSpans; }
        }

        internal void Add(Memory memory)
        {
            if (memory is MemoryBit bit)
            {
                bits.Add(bit);
            }
            else if (memory is MemoryInt integer)
            {
                ints.Add(integer);
            }
            else if (memory is MemoryFloat floating)
            {
                floats.Add(floating);
            }
            else if (memory is MemoryDateTime dateTime)
            {
                dateTimes.Add(dateTime);
            }
            else
            {
                timeSpans.Add((MemoryTimeSpan)memory);
            }
        }
    }
}
