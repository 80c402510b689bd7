/*
 * WireLogic is tested on its own, with no running game, using a 5×2 grid of fresh LevelTile
 * objects. Wires are set bit by bit, and signals are read after a fixed number of update passes.
 * The class is outside the Game collection because it shares no state with the game.
 */
using Xunit;

namespace CircuitCracker.Tests
{
    public class WireLogicTests
    {
        readonly LevelTile[,] map = new LevelTile[5, 2];
        readonly WireLogic logic = new WireLogic();

        public WireLogicTests()
        {
            for (int x = 0; x < 5; x++)
                for (int y = 0; y < 2; y++)
                    map[x, y] = new LevelTile(x, y);
            // InitWireLogic is given the map after every tile exists; the tests only change wires
            // and sources afterwards.
            logic.InitWireLogic(map);
        }

        void Wire(int x, int y, int wire, Gate gate = Gate.None)
        {
            // Wire and tmpWire are set to the same mask so both hold the wiring from the start.
            map[x, y].Wire = map[x, y].tmpWire = wire;
            map[x, y].Gate = gate;
        }

        int Run(int x, int y, int layer = 0)
        {
            // Ten passes of UpdateWires are run before the signal is read.
            for (int i = 0; i < 10; i++)
                logic.UpdateWires();
            return map[x, y].signalStrength[layer];
        }

        [Fact]
        public void SourcePowersWireAndSignalGoesWithIt()
        {
            Wire(0, 1, 0x2);
            for (int x = 1; x < 4; x++)
                Wire(x, 1, 0xa);
            Wire(4, 1, 0x8);
            map[0, 1].source = true;
            // In this five-tile chain the far end at (4,1) is expected to read 5 while (0,1) is a
            // source, and 0 once it stops.
            Assert.Equal(5, Run(4, 1));
            map[0, 1].source = false;
            Assert.Equal(0, Run(4, 1));
        }

        // gate at (1,1): input a from a source at (0,1) on layer 1, input b from a source at (1,0) on layer 2,
        // output on layer 0 to the right
        [Theory]
        [InlineData(1, false, null, true)]
        [InlineData(1, true, null, false)]
        [InlineData(2, true, null, true)]
        [InlineData(2, true, false, false)]
        [InlineData(2, true, true, true)]
        [InlineData(3, false, true, true)]
        [InlineData(3, false, false, false)]
        [InlineData(4, true, true, false)]
        [InlineData(4, true, false, true)]
        public void GatesCombineTheirInputs(int gate, bool a, bool? b, bool output)
        {
            Wire(0, 1, 0x2);
            // The shifts by 4 and 8 put the masks in separate four-bit groups. The group at 8 is
            // set only when input b is used.
            Wire(1, 1, 0x2 | 0x8 << 4 | (b != null ? 0x1 << 8 : 0), (Gate)gate);
            Wire(2, 1, 0x8);
            map[0, 1].source = a;
            if (b != null)
            {
                Wire(1, 0, 0x4);
                map[1, 0].source = b.Value;
            }
            // The rows expect gate 1 to invert a, and gate 2 to pass a when b is absent and
            // otherwise give a and b. Gate 3 gives a or b, and gate 4 gives true only when a and b
            // differ.
            Assert.Equal(output, Run(2, 1) > 0);
        }

        [Fact]
        public void ToggleFlipsOnRisingInput()
        {
            Wire(0, 1, 0x2);
            Wire(1, 1, 0x2 | 0x8 << 4, Gate.Toggle);
            Wire(2, 1, 0x8);
            // The toggle starts off, turns on at the first rising input, stays on when the input
            // falls, and turns off at the next rise.
            Assert.Equal(0, Run(2, 1));
            map[0, 1].source = true;
            Assert.NotEqual(0, Run(2, 1));
            map[0, 1].source = false;
            Assert.NotEqual(0, Run(2, 1));
            map[0, 1].source = true;
            Assert.Equal(0, Run(2, 1));
        }
    }
}
