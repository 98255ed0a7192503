using System;

namespace ControlIO.Engine
{
    /// <summary>
    /// The memory map shared with the external application: every bit, int, float, DateTime and
    /// TimeSpan cell of the three areas, exchanged with the shared file by Update.
    /// </summary>
    public class MemoryMap
    {
        private static readonly Lazy<MemoryMap> instance = new Lazy<MemoryMap>(() => new MemoryMap(MemoryMapLayout.DefaultPath));

        private readonly MemoryMapLayout file;
        private readonly Memory[] cells;

        /// <summary>
        /// Opens a memory map over the shared file at path (Instance uses the default path).
        /// </summary>
        public MemoryMap(string path)
        {
            file = new MemoryMapLayout(path);
            cells = new Memory[MemoryMapLayout.Cell(MemoryType.Internal, typeof(MemoryTimeSpan), 255) + 1];
            foreach (MemoryType area in new[] { MemoryType.Input, MemoryType.Output, MemoryType.Internal })
            {
                for (int address = 0; address < 512; address++)
                {
                    Put(new MemoryBit(area, address));
                }
                for (int address = 0; address < 256; address++)
                {
                    Put(new MemoryInt(area, address));
                    Put(new MemoryFloat(area, address));
                    Put(new MemoryDateTime(area, address));
                    Put(new MemoryTimeSpan(area, address));
                }
            }
        }

        /// <summary>
        /// Raised by Update with the input memories the external application renamed.
        /// </summary>
        public event MemoriesChangedEventHandler InputsNameChanged;

        /// <summary>
        /// Raised by Update with the output memories the external application renamed.
        /// </summary>
        public event MemoriesChangedEventHandler OutputsNameChanged;

        /// <summary>
        /// Raised by Update with the internal memories the external application renamed.
        /// </summary>
        public event MemoriesChangedEventHandler MemoriesNameChanged;

        /// <summary>
        /// The memory map over the default path (the setting CONTROLIO_MEMORY_MAP).
        /// </summary>
        public static MemoryMap Instance
        {
            get { return instance.Value; }
        }

        /// <summary>
        /// The bit at an address (0-511) of an area.
        /// </summary>
        public MemoryBit GetBit(int address, MemoryType type)
        {
            return (MemoryBit)cells[MemoryMapLayout.Cell(type, typeof(MemoryBit), address)];
        }

        /// <summary>
        /// A free bit of an area (see Free).
        /// </summary>
        public MemoryBit GetBit(MemoryType type)
        {
            return (MemoryBit)Free(type, typeof(MemoryBit));
        }

        /// <summary>
        /// The int at an address (0-255) of an area.
        /// </summary>
        public MemoryInt GetInt(int address, MemoryType type)
        {
            return (MemoryInt)cells[MemoryMapLayout.Cell(type, typeof(MemoryInt), address)];
        }

        /// <summary>
        /// A free int of an area (see Free).
        /// </summary>
        public MemoryInt GetInt(MemoryType type)
        {
            return (MemoryInt)Free(type, typeof(MemoryInt));
        }

        /// <summary>
        /// The float at an address (0-255) of an area.
        /// </summary>
        public MemoryFloat GetFloat(int address, MemoryType type)
        {
            return (MemoryFloat)cells[MemoryMapLayout.Cell(type, typeof(MemoryFloat), address)];
        }

        /// <summary>
        /// A free float of an area (see Free).
        /// </summary>
        public MemoryFloat GetFloat(MemoryType type)
        {
            return (MemoryFloat)Free(type, typeof(MemoryFloat));
        }

        /// <summary>
        /// The DateTime at an address (0-255) of an area.
        /// </summary>
        public MemoryDateTime GetDateTime(int address, MemoryType type)
        {
            return (MemoryDateTime)cells[MemoryMapLayout.Cell(type, typeof(MemoryDateTime), address)];
        }

        /// <summary>
        /// A free DateTime of an area (see Free).
        /// </summary>
        public MemoryDateTime GetDateTime(MemoryType type)
        {
            return (MemoryDateTime)Free(type, typeof(MemoryDateTime));
        }

        /// <summary>
        /// The TimeSpan at an address (0-255) of an area.
        /// </summary>
        public MemoryTimeSpan GetTimeSpan(int address, MemoryType type)
        {
            return (MemoryTimeSpan)cells[MemoryMapLayout.Cell(type, typeof(MemoryTimeSpan), address)];
        }

        /// <summary>
        /// A free TimeSpan of an area (see Free).
        /// </summary>
        public MemoryTimeSpan GetTimeSpan(MemoryType type)
        {
            return (MemoryTimeSpan)Free(type, typeof(MemoryTimeSpan));
        }

        /// <summary>
        /// Exchanges the map with the shared file. Output and Internal values are written; Input
        /// values are read, except an input value this program changed since the last Update,
        /// which is written instead (for example the time factor set to 1 at start-up, or an
        /// input reset on release): the external application owns the inputs, but would otherwise
        /// undo the program's own writes with whatever the file held. Names this program changed
        /// are written; names the external application changed are read and raise the event of
        /// their area once, on the caller's thread. Where both sides changed one value or name
        /// between two updates, this program's change wins.
        /// </summary>
        public void Update()
        {
            var changed = new MemoriesChangedEventArgs[3];
            foreach (Memory memory in cells)
            {
                memory.Exchange(file, memory.MemoryType != MemoryType.Input || memory.ValueChanged);
                memory.ValueChanged = false;
                if (memory.NameChanged)
                {
                    memory.NameSequence = file.WriteName(memory.Cell, memory.Name, false);
                    memory.NameChanged = false;
                }
                else if (file.NameSequence(memory.Cell) != memory.NameSequence)
                {
                    memory.NameSequence = file.NameSequence(memory.Cell);
                    // Names that this program wrote, in this run or an earlier one, are not read
                    // back.
                    if (file.IsExternalName(memory.Cell))
                    {
                        memory.SetName(file.ReadName(memory.Cell));
                        int area = (int)memory.MemoryType;
                        changed[area] = changed[area] ?? new MemoriesChangedEventArgs();
                        changed[area].Add(memory);
                    }
                }
            }
            if (changed[(int)MemoryType.Input] != null)
            {
                InputsNameChanged?.Invoke(this, changed[(int)MemoryType.Input]);
            }
            if (changed[(int)MemoryType.Output] != null)
            {
                OutputsNameChanged?.Invoke(this, changed[(int)MemoryType.Output]);
            }
            if (changed[(int)MemoryType.Internal] != null)
            {
                MemoriesNameChanged?.Invoke(this, changed[(int)MemoryType.Internal]);
            }
        }

        /// <summary>
        /// The lowest cell of a type and area that has no name and that no free-address request
        /// has handed out since its name was last cleared; it is marked as handed out.
        /// </summary>
        private Memory Free(MemoryType area, Type memory)
        {
            for (int address = 0; address < MemoryMapLayout.Count(memory); address++)
            {
                Memory cell = cells[MemoryMapLayout.Cell(area, memory, address)];
                if (!cell.HasName && !cell.HandedOut)
                {
                    cell.HandedOut = true;
                    return cell;
                }
            }
            throw new InvalidOperationException("No free " + memory.Name + " is left in the " + area + " area.");
        }

        private void Put(Memory memory)
        {
            cells[memory.Cell] = memory;
        }
    }
}
