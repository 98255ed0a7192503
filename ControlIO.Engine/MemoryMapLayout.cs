using System;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace ControlIO.Engine
{
    /// <summary>
    /// The shared file both programs map, with a fixed place for every value and name. Cells are
    /// counted area by area (Input, Output, Internal), and inside an area bits 0-511 come first,
    /// then ints, floats, DateTimes and TimeSpans 0-255 each. The file holds one 8-byte value slot
    /// per cell, followed by one name record per cell: a 4-byte sequence number, a 1-byte writer
    /// (1 this program, 2 the external application), a 1-byte length and 64 UTF-16 characters.
    /// </summary>
    public class MemoryMapLayout
    {
        /// <summary>
        /// Longest name a cell keeps.
        /// </summary>
        public const int NameLength = 64;

        private const int CellsPerArea = 512 + 4 * 256;
        private const int CellCount = 3 * CellsPerArea;
        private const int NameRecordSize = 4 + 1 + 1 + 2 * NameLength;
        private const long NamesStart = CellCount * 8L;
        private const long Size = NamesStart + CellCount * (long)NameRecordSize;

        private static readonly Type[] Types =
        {
            typeof(MemoryBit), typeof(MemoryInt), typeof(MemoryFloat), typeof(MemoryDateTime), typeof(MemoryTimeSpan)
        };

        private readonly MemoryMappedViewAccessor view;

        /// <summary>
        /// Opens the file, or makes it, for shared reading and writing.
        /// </summary>
        public MemoryMapLayout(string path)
        {
            var stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            if (stream.Length < Size)
            {
                stream.SetLength(Size);
            }
            view = MemoryMappedFile.CreateFromFile(stream, null, Size, MemoryMappedFileAccess.ReadWrite, HandleInheritability.None, false)
                .CreateViewAccessor();
        }

        /// <summary>
        /// The setting CONTROLIO_MEMORY_MAP (an environment variable), by default
        /// ControlIO.MemoryMap in the temp folder.
        /// </summary>
        public static string DefaultPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("CONTROLIO_MEMORY_MAP");
                return string.IsNullOrEmpty(path) ? Path.Combine(Path.GetTempPath(), "ControlIO.MemoryMap") : path;
            }
        }

        /// <summary>
        /// Number of addresses of a memory type in each area: 512 bits, 256 of the others.
        /// </summary>
        public static int Count(Type memory)
        {
            return memory == typeof(MemoryBit) ? 512 : 256;
        }

        /// <summary>
        /// Index of the cell of a memory type, area and address; throws for a type or address
        /// outside the map.
        /// </summary>
        public static int Cell(MemoryType area, Type memory, int address)
        {
            int type = Array.IndexOf(Types, memory);
            if (type < 0 || address < 0 || address >= Count(memory))
            {
                throw new ArgumentOutOfRangeException(nameof(address), memory.Name + " " + address + " is not in the memory map.");
            }
            return (int)area * CellsPerArea + (type == 0 ? 0 : 512 + (type - 1) * 256) + address;
        }

        /// <summary>
        /// Reads the bit value of a cell.
        /// </summary>
        public bool ReadBit(int cell)
        {
            return view.ReadByte(cell * 8L) != 0;
        }

        /// <summary>
        /// Writes the bit value of a cell.
        /// </summary>
        public void WriteBit(int cell, bool value)
        {
            view.Write(cell * 8L, (byte)(value ? 1 : 0));
        }

        /// <summary>
        /// Reads the int value of a cell.
        /// </summary>
        public int ReadInt(int cell)
        {
            return view.ReadInt32(cell * 8L);
        }

        /// <summary>
        /// Writes the int value of a cell.
        /// </summary>
        public void WriteInt(int cell, int value)
        {
            view.Write(cell * 8L, value);
        }

        /// <summary>
        /// Reads the float value of a cell.
        /// </summary>
        public float ReadFloat(int cell)
        {
            return view.ReadSingle(cell * 8L);
        }

        /// <summary>
        /// Writes the float value of a cell.
        /// </summary>
        public void WriteFloat(int cell, float value)
        {
            view.Write(cell * 8L, value);
        }

        /// <summary>
        /// Reads the DateTime (as ticks) value of a cell.
        /// </summary>
        public DateTime ReadDateTime(int cell)
        {
            return new DateTime(view.ReadInt64(cell * 8L));
        }

        /// <summary>
        /// Writes the DateTime (as ticks) value of a cell.
        /// </summary>
        public void WriteDateTime(int cell, DateTime value)
        {
            view.Write(cell * 8L, value.Ticks);
        }

        /// <summary>
        /// Reads the TimeSpan (as ticks) value of a cell.
        /// </summary>
        public TimeSpan ReadTimeSpan(int cell)
        {
            return new TimeSpan(view.ReadInt64(cell * 8L));
        }

        /// <summary>
        /// Writes the TimeSpan (as ticks) value of a cell.
        /// </summary>
        public void WriteTimeSpan(int cell, TimeSpan value)
        {
            view.Write(cell * 8L, value.Ticks);
        }

        /// <summary>
        /// Name of a cell, "" when it has none.
        /// </summary>
        public string ReadName(int cell)
        {
            long record = NamesStart + cell * (long)NameRecordSize;
            var text = new char[Math.Min((int)view.ReadByte(record + 5), NameLength)];
            view.ReadArray(record + 6, text, 0, text.Length);
            return new string(text);
        }

        /// <summary>
        /// Writes a name (cut to 64 characters) and who wrote it, then counts the change. The
        /// sequence number is written last, so a reader that sees it changed finds the whole name.
        /// Returns the new sequence number.
        /// </summary>
        public int WriteName(int cell, string name, bool external)
        {
            long record = NamesStart + cell * (long)NameRecordSize;
            char[] text = (name ?? "").ToCharArray(0, Math.Min((name ?? "").Length, NameLength));
            view.WriteArray(record + 6, text, 0, text.Length);
            view.Write(record + 5, (byte)text.Length);
            view.Write(record + 4, (byte)(external ? 2 : 1));
            int sequence = view.ReadInt32(record) + 1;
            view.Write(record, sequence);
            return sequence;
        }

        /// <summary>
        /// Counts every name written to a cell, by either side.
        /// </summary>
        internal int NameSequence(int cell)
        {
            return view.ReadInt32(NamesStart + cell * (long)NameRecordSize);
        }

        /// <summary>
        /// Whether the external application wrote the cell's name last.
        /// </summary>
        internal bool IsExternalName(int cell)
        {
            return view.ReadByte(NamesStart + cell * (long)NameRecordSize + 4) == 2;
        }
    }
}
