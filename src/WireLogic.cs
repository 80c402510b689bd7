/*
 * Steps a grid of wire tiles one tick at a time. Each wired tile holds a strength on four layers:
 * 1 marks a source or gate output, and each hop of wire adds 1. A tick recomputes all of them from
 * the previous tick's values in four passes: nearest neighbour strengths, wire and gate rules,
 * pick-up from steady neighbours, then a copy to the live state. InitWireLogic must run before
 * UpdateWires.
 */
using CircuitCracker.LevelObjects;

namespace CircuitCracker
{
    internal class WireLogic
    {
        private LevelTile[,] levelMap;
        /// <summary>
        /// A signal is picked up only while the nearest neighbour's strength is below this, so
        /// picked-up strengths stop at 1000.
        /// </summary>
        private const int signalRange = 1000;

        private const int nDirs = 4;

        /// <summary>
        /// X and Y offsets for up, right, down and left, with Y growing downward; oppDirs maps each
        /// to its reverse, for example 1 (right) to 3 (left).
        /// </summary>
        private readonly int[,] dirs = { { 0, -1 }, { 1, 0 }, { 0, 1 }, { -1, 0 } };
        private readonly int[] oppDirs = { 2, 3, 0, 1 };

        // Store state until new logic has been calculated, otherwise processing order matters
        // Look at pre-update state only, but also determine next state until it's time to apply it

        public void InitWireLogic(LevelTile[,] levelMap) {
            this.levelMap = levelMap;
        }

        public void ResetLogic() {
            if (levelMap == null) return;

            // Clear signal strength for next update
            foreach (var tile in levelMap) {
                System.Array.Clear(tile.signalStrength, 0, nDirs);
            }
        }

        //Logic gates
        public void UpdateWires()
        {
            //Pre-pass: store min signal from nearby wires
            foreach (var tile in levelMap)
            {
                if (tile.Wire != 0)
                {
                    //Reset min signals
                    System.Array.Clear(tile.minNearStrength, 0, nDirs);

                    //Find input signal from nearby wires
                    for (int i = 0; i < nDirs; i++)
                    {
                        int layer = tile.GetWireLayer(i);
                        if (layer != -1)
                        {
                            int dx = tile.pos.X + dirs[i, 0];
                            int dy = tile.pos.Y + dirs[i, 1];
                            // Reads the neighbour's strength on the layer used by its wire that
                            // faces back toward this tile.
                            int nearSignal = levelMap[dx, dy].signalStrength[levelMap[dx, dy].GetWireLayer(oppDirs[i])];
                            // Keeps the smallest nonzero strength per layer, where 0 means no
                            // powered neighbour; neighbours at 3 and 5 leave 3.
                            if (nearSignal != 0 && (tile.minNearStrength[layer] == 0 || nearSignal < tile.minNearStrength[layer]))
                                tile.minNearStrength[layer] = nearSignal;
                        }
                    }
                }
            }

            //Pre-pass: AND, OR, XOR, NOT, toggle, source
            foreach (var tile in levelMap)
            {
                if (tile.Wire != 0)
                {
                    for (int i = 0; i < nDirs; i++) {
                        // A wire keeps its signal only while some neighbour is closer to a source.
                        // Strength 4 next to a 3 stays at 4, but once that 3 loses its own input,
                        // the chain drops to 0 hop by hop.
                        if (tile.signalStrength[i] > tile.minNearStrength[i] && tile.minNearStrength[i] > 0) {
                            // Propagate wires
                            tile.nextStrength[i] = tile.minNearStrength[i] + 1;
                        } else {
                            tile.nextStrength[i] = 0;
                        }
                    }

                    // Handle gates
                    switch (tile.Gate) {
                        // Gates write their output on layer 0 and read their inputs from layers 1
                        // to 3.
                        case Gate.Not:
                            if (tile.signalStrength[1] <= 0) {
                                tile.nextStrength[0] = 1;
                            }
                            break;
                         case Gate.And:
                            // An input counts as met when it is powered or when GetTmpLayer
                            // reports 0 for that layer.
                            if ((tile.signalStrength[1] > 0 || tile.GetTmpLayer(1) == 0) &&
                                (tile.signalStrength[2] > 0 || tile.GetTmpLayer(2) == 0) &&
                                (tile.signalStrength[3] > 0 || tile.GetTmpLayer(3) == 0)) {
                                tile.nextStrength[0] = 1;
                            }
                            break;
                        case Gate.Or:
                            if (tile.signalStrength[1] > 0 || tile.signalStrength[2] > 0 || tile.signalStrength[3] > 0) {
                                tile.nextStrength[0] = 1;
                            }
                            break;
                        case Gate.Xor:
                            // True when an odd number of the three inputs are powered.
                            if ((tile.signalStrength[1] > 0) ^ (
                                (tile.signalStrength[2] > 0) ^
                                (tile.signalStrength[3] > 0) )){
                                tile.nextStrength[0] = 1;
                            }
                            break;
                         case Gate.Toggle:
                            // Stays on while on
                            if (tile.signalStrength[0] == 1) {
                                tile.nextStrength[0] = 1;
                            }
                            break;
                    }

                    // Sources power every layer
                    if (tile.source) {
                        tile.nextStrength[0] = 1;
                        tile.nextStrength[1] = 1;
                        tile.nextStrength[2] = 1;
                        tile.nextStrength[3] = 1;
                    }
                }
            }

            //Pre-pass: pick up signal from neighbours whose signal is steady
            foreach (var tile in levelMap)
            {
                if (tile.Wire != 0)
                {
                    for (int i = 0; i < nDirs; i++)
                    {
                        int layer = tile.GetWireLayer(i);
                        // Only layers that are off now and stay off after the previous pass can
                        // pick up signal, so a held strength is never raised here.
                        if (layer != -1 && tile.signalStrength[layer] == 0 && tile.nextStrength[layer] == 0)
                        {
                            int dx = tile.pos.X + dirs[i, 0];
                            int dy = tile.pos.Y + dirs[i, 1];

                            int oppositeLayer = levelMap[dx, dy].GetWireLayer(oppDirs[i]);
                            // The neighbour must be powered and unchanged this tick, so a chain
                            // that is dropping out is not refilled; with a steady neighbour at 4,
                            // the new strength is 5. Tiles written here are off now and fail this
                            // check when read as neighbours, so grid order does not matter.
                            if (levelMap[dx, dy].signalStrength[oppositeLayer] != 0 && levelMap[dx, dy].signalStrength[oppositeLayer] == levelMap[dx, dy].nextStrength[oppositeLayer] && tile.minNearStrength[layer] < signalRange)
                                tile.nextStrength[layer] = tile.minNearStrength[layer] + 1;
                        }
                    }

                    // Toggle gates flip on a rising input
                    if (tile.Gate == Gate.Toggle && tile.signalStrength[1] == 0 && tile.nextStrength[1] != 0) {
                        // Flips the output left by the earlier pass: an output of 1 becomes 0, and
                        // anything else becomes 1.
                        if (tile.nextStrength[0] == 1) {
                            tile.nextStrength[0] = 0;
                        } else {
                            tile.nextStrength[0] = 1;
                        }
                    }
                }
            }

            //Post-pass: apply stored values
            foreach (var tile in levelMap)
            {
                if (tile.Wire != 0)
                    System.Array.Copy(tile.nextStrength, tile.signalStrength, nDirs);
            }
        }
    }
}
