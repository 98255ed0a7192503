using System;
using System.IO;
using System.Linq;
using ControlIO.Engine;
using Xunit;

namespace ControlIO.Tests
{
    /// <summary>
    /// The memory map's exchange with the external side, played here through the shared layout.
    /// </summary>
    public class MemoryMapTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own file, deleted in
        /// Dispose.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".MemoryMap");
        private readonly MemoryMap map;
        private readonly MemoryMapLayout external;

        public MemoryMapTests()
        {
            map = new MemoryMap(path);
            external = new MemoryMapLayout(path);
        }

        public void Dispose()
        {
            File.Delete(path);
        }

        [Fact]
        public void OutputValueReachesFileOnUpdate()
        {
            int cell = MemoryMapLayout.Cell(MemoryType.Output, typeof(MemoryInt), 3);
            map.GetInt(3, MemoryType.Output).Value = 42;
            // Before Update the value lives only in the object; the file still holds zero.
            Assert.Equal(0, external.ReadInt(cell));

            map.Update();

            Assert.Equal(42, external.ReadInt(cell));
        }

        [Fact]
        public void ExternalInputValueAndNamesComeBackAndRaiseTheirEventOnce()
        {
            int inputs = 0, outputs = 0, internals = 0;
            MemoriesChangedEventArgs inputArgs = null, internalArgs = null;
            map.InputsNameChanged += (sender, value) => { inputs++; inputArgs = value; };
            map.OutputsNameChanged += (sender, value) => outputs++;
            map.MemoriesNameChanged += (sender, value) => { internals++; internalArgs = value; };
            external.WriteFloat(MemoryMapLayout.Cell(MemoryType.Input, typeof(MemoryFloat), 240), 2.5f);
            external.WriteName(MemoryMapLayout.Cell(MemoryType.Input, typeof(MemoryBit), 496), "Run", true);
            external.WriteName(MemoryMapLayout.Cell(MemoryType.Internal, typeof(MemoryDateTime), 7), "Stamp", true);

            // The second Update checks that the events fire on the first pull only, not again when
            // nothing changed.
            map.Update();
            map.Update();

            Assert.Equal(2.5f, map.GetFloat(240, MemoryType.Input).Value);
            // Only areas that received a name raise their event; the output area got none.
            Assert.Equal((1, 0, 1), (inputs, outputs, internals));
            Assert.Same(map.GetBit(496, MemoryType.Input), Assert.Single(inputArgs.MemoriesBit));
            Assert.Equal("Run", map.GetBit(496, MemoryType.Input).Name);
            Assert.Same(map.GetDateTime(7, MemoryType.Internal), Assert.Single(internalArgs.MemoriesDateTime));
            Assert.Empty(internalArgs.MemoriesTimeSpan);
        }

        [Fact]
        public void NameSetByProgramReachesFileAndRaisesNoEvent()
        {
            int events = 0;
            map.OutputsNameChanged += (sender, value) => events++;
            // A name set on the program side is pushed, not taken as an external change.
            map.GetBit(499, MemoryType.Output).Name = "Running";

            map.Update();
            map.Update();

            Assert.Equal(0, events);
            Assert.Equal("Running", external.ReadName(MemoryMapLayout.Cell(MemoryType.Output, typeof(MemoryBit), 499)));
        }

        [Fact]
        public void InputValueChangedByProgramIsPushedNotOverwritten()
        {
            map.GetFloat(240, MemoryType.Input).Value = 1f;

            // The program's change wins: Update pushes it instead of pulling the file's value over
            // it.
            map.Update();
            map.Update();

            Assert.Equal(1f, map.GetFloat(240, MemoryType.Input).Value);
            Assert.Equal(1f, external.ReadFloat(MemoryMapLayout.Cell(MemoryType.Input, typeof(MemoryFloat), 240)));
        }

        [Fact]
        public void TwoGettersForOneCellGiveOneObject()
        {
            Assert.Same(map.GetTimeSpan(9, MemoryType.Internal), map.GetTimeSpan(9, MemoryType.Internal));
            Assert.NotSame(map.GetBit(9, MemoryType.Input), map.GetBit(9, MemoryType.Output));
        }

        [Fact]
        public void FreeAddressSkipsNamedAndHandedOutCellsUntilTheNameIsCleared()
        {
            map.GetBit(0, MemoryType.Internal).Name = "Taken";

            // Address 0 is named, so the search skips it; a handed-out cell stays reserved even
            // without a name.
            MemoryBit first = map.GetBit(MemoryType.Internal);
            Assert.Equal(1, first.Address);
            Assert.Equal(2, map.GetBit(MemoryType.Internal).Address);

            first.Name = "Node";
            // Clearing the name, which then reads as empty, frees the cell again.
            first.Name = null;
            Assert.Equal("", first.Name);
            Assert.Same(first, map.GetBit(MemoryType.Internal));
        }

        [Fact]
        public void AddressesAndNamesKeepToTheAreaLimits()
        {
            // Output bits run 0 to 511 and input floats 0 to 255; names are cut to 64 characters.
            Assert.Equal(511, map.GetBit(511, MemoryType.Output).Address);
            Assert.Throws<ArgumentOutOfRangeException>(() => map.GetBit(512, MemoryType.Output));
            Assert.Throws<ArgumentOutOfRangeException>(() => map.GetFloat(256, MemoryType.Input));
            Assert.Throws<ArgumentOutOfRangeException>(() => map.GetInt(-1, MemoryType.Internal));

            MemoryInt memory = map.GetInt(255, MemoryType.Internal);
            memory.Name = new string('n', 70);
            map.Update();

            Assert.Equal(new string('n', 64), memory.Name);
            Assert.Equal(memory.Name, external.ReadName(MemoryMapLayout.Cell(MemoryType.Internal, typeof(MemoryInt), 255)));
        }
    }
}
