using System.ComponentModel;

namespace ControlIO.Engine
{
    /// <summary>
    /// One cell of the memory map: its area, address and name. The typed memories add the value.
    /// The map makes one object per cell, so every getter for a cell returns the same object.
    /// </summary>
    public abstract class Memory : INotifyPropertyChanged
    {
        private string name = "";

        internal Memory(MemoryType memoryType, int address)
        {
            MemoryType = memoryType;
            Address = address;
            Cell = MemoryMapLayout.Cell(memoryType, GetType(), address);
        }

        /// <summary>
        /// Raised with "Name" when the name changes, whichever side renamed the cell.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Area of the cell.
        /// </summary>
        public MemoryType MemoryType { get; }

        /// <summary>
        /// Address of the cell in its area.
        /// </summary>
        public int Address { get; }

        /// <summary>
        /// Name of the cell, at most 64 characters (longer names are cut). Setting null reads back
        /// as "". A name set here reaches the external application on the next Update.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                if (SetName(value))
                {
                    NameChanged = true;
                }
            }
        }

        /// <summary>
        /// Whether the cell has a name, that is Name is not "".
        /// </summary>
        public bool HasName
        {
            get { return name != ""; }
        }

        /// <summary>
        /// Index of the cell in the shared file.
        /// </summary>
        internal int Cell { get; }

        /// <summary>
        /// Set when this program renamed the cell since the last Update.
        /// </summary>
        internal bool NameChanged { get; set; }

        /// <summary>
        /// The file's name sequence number as of the last Update.
        /// </summary>
        internal int NameSequence { get; set; }

        /// <summary>
        /// Set when a free-address request handed the cell out; cleared when its name is cleared.
        /// </summary>
        internal bool HandedOut { get; set; }

        /// <summary>
        /// Set when this program changed the value since the last Update.
        /// </summary>
        internal bool ValueChanged { get; set; }

        /// <summary>
        /// Returns the name.
        /// </summary>
        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Sets the name without marking it for the file; returns whether it changed. Clearing the
        /// name frees the cell for the next free-address request.
        /// </summary>
        internal bool SetName(string value)
        {
            value = value ?? "";
            if (value.Length > MemoryMapLayout.NameLength)
            {
                value = value.Substring(0, MemoryMapLayout.NameLength);
            }
            if (value == "")
            {
                HandedOut = false;
            }
            if (value == name)
            {
                return false;
            }
            name = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name"));
            return true;
        }

        /// <summary>
        /// Writes the value to the file when push is set, else reads it from there.
        /// </summary>
        internal abstract void Exchange(MemoryMapLayout file, bool push);
    }
}
