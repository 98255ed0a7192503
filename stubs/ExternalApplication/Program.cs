// Stand-in for the external application at the other end of the memory map: a console program
// with typed commands, so a user can play the external side (name cells, set inputs, show outputs).
using System;
using System.Globalization;
using ControlIO.Engine;

namespace ExternalApplication
{
    /// <summary>
    /// Opens the shared file of CONTROLIO_MEMORY_MAP through the engine's layout and reads one
    /// command a line from the console. For example "set bit 496 1" asks the program to run,
    /// "set float 240 2" sets the time factor and "show output bit 499" tells whether it runs.
    /// </summary>
    public static class Program
    {
        private static readonly string[] TypeNames = { "bit", "int", "float", "datetime", "timespan" };
        private static readonly Type[] Types =
        {
            typeof(MemoryBit), typeof(MemoryInt), typeof(MemoryFloat), typeof(MemoryDateTime), typeof(MemoryTimeSpan)
        };

        public static void Main()
        {
            var file = new MemoryMapLayout(MemoryMapLayout.DefaultPath);
            Console.WriteLine("Memory map " + MemoryMapLayout.DefaultPath);
            Console.WriteLine("Commands: name <area> <type> <address> <text> | set <type> <address> <value> (input area)"
                + " | show <area> <type> <address> | outputs | quit");
            Console.WriteLine("Areas: input, output, internal. Types: " + string.Join(", ", TypeNames) + ".");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(new[] { ' ' }, 5, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    switch (words.Length > 0 ? words[0] : "")
                    {
                        case "name":
                            file.WriteName(Cell(words[1], words[2], words[3]), words.Length > 4 ? words[4] : "", true);
                            break;
                        case "set":
                            Write(file, Cell("input", words[1], words[2]), Array.IndexOf(TypeNames, words[1]), words[3]);
                            break;
                        case "show":
                            int cell = Cell(words[1], words[2], words[3]);
                            object value = Read(file, cell, Array.IndexOf(TypeNames, words[2]));
                            Console.WriteLine(Convert.ToString(value, CultureInfo.InvariantCulture) + " \"" + file.ReadName(cell) + "\"");
                            break;
                        case "outputs":
                            ShowOutputs(file);
                            break;
                        case "quit":
                            return;
                        case "":
                            break;
                        default:
                            Console.WriteLine("Unknown command: " + words[0]);
                            break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error: " + e.Message);
                }
            }
        }

        // Lists the output cells that have a name or a value other than the default.
        private static void ShowOutputs(MemoryMapLayout file)
        {
            for (int type = 0; type < Types.Length; type++)
            {
                for (int address = 0; address < MemoryMapLayout.Count(Types[type]); address++)
                {
                    int cell = MemoryMapLayout.Cell(MemoryType.Output, Types[type], address);
                    object value = Read(file, cell, type);
                    string name = file.ReadName(cell);
                    if (name != "" || !value.Equals(Activator.CreateInstance(value.GetType())))
                    {
                        Console.WriteLine("output " + TypeNames[type] + " " + address + " = "
                            + Convert.ToString(value, CultureInfo.InvariantCulture) + " \"" + name + "\"");
                    }
                }
            }
        }

        private static int Cell(string area, string type, string address)
        {
            int index = Array.IndexOf(TypeNames, type);
            if (index < 0)
            {
                throw new ArgumentException("Unknown type: " + type);
            }
            return MemoryMapLayout.Cell((MemoryType)Enum.Parse(typeof(MemoryType), area, true), Types[index], int.Parse(address));
        }

        private static object Read(MemoryMapLayout file, int cell, int type)
        {
            switch (type)
            {
                case 0: return file.ReadBit(cell);
                case 1: return file.ReadInt(cell);
                case 2: return file.ReadFloat(cell);
                case 3: return file.ReadDateTime(cell);
                default: return file.ReadTimeSpan(cell);
            }
        }

        private static void Write(MemoryMapLayout file, int cell, int type, string text)
        {
            CultureInfo culture = CultureInfo.InvariantCulture;
            switch (type)
            {
                case 0: file.WriteBit(cell, text == "1" || (text != "0" && bool.Parse(text))); break;
                case 1: file.WriteInt(cell, int.Parse(text, culture)); break;
                case 2: file.WriteFloat(cell, float.Parse(text, culture)); break;
                case 3: file.WriteDateTime(cell, DateTime.Parse(text, culture)); break;
                default: file.WriteTimeSpan(cell, TimeSpan.Parse(text, culture)); break;
            }
        }
    }
}
