/*
 * One cell of the level grid. Assigning wire, color, object id or facing, gate or wall through the
 * properties sets Dirty until ResetDirty, while public fields such as tmpWire, obj and the
 * strength arrays change without marking it. Wire packs four layers of four direction bits, with
 * direction d of layer L at bit L*4+d.
 */
using CircuitCracker.LevelObjects;
using Microsoft.Xna.Framework;

namespace CircuitCracker
{
    class LevelTile
    {
        public readonly Point pos;
        public int tmpWire;
        public string objData;
        public LevelObject obj;
        public bool source;

        public int[] signalStrength = new int[4];
        public int[] minNearStrength = new int[4];
        public int[] nextStrength = new int[4];

        public bool Dirty { get; private set; }

        private int wire, color, objId = -1, objFacing, gateFacing;
        private Gate gate;
        private bool wall;

        public int Wire { get { return wire; } set { wire = value; Dirty = true; } }
        public int Color { get { return color; } set { color = value; Dirty = true; } }
        public int ObjId { get { return objId; } set { objId = value; Dirty = true; } }
        public int ObjFacing { get { return objFacing; } set { objFacing = value; Dirty = true; } }
        public Gate Gate { get { return gate; } set { gate = value; Dirty = true; } }
        public int GateFacing { get { return gateFacing; } set { gateFacing = value; Dirty = true; } }
        public bool Wall { get { return wall; } set { wall = value; Dirty = true; } }

        public LevelTile(int x, int y)
        {
            pos = new Point(x, y);
        }

        public void ResetDirty()
        {
            Dirty = false;
        }

        public int GetWireLayer(int dir)
        {
            // Returns the lowest layer with a wire toward dir, or -1; e.g. wire 0x20 has only bit
            // 5 set, so dir 1 gives layer 1 and every other dir gives -1.
            for (int layer = 0; layer < 4; layer++)
                if ((wire >> (layer * 4 + dir) & 1) != 0)
                    return layer;
            return -1;
        }

        public int GetTmpLayer(int layer)
        {
            // The four direction bits of one layer, e.g. tmpWire 0x30 with layer 1 gives 3.
            return tmpWire >> (layer * 4) & 0xf;
        }

        public int GetObjectColor()
        {
            // The object colour sits in bits 12 to 14 of color, so it ranges from 0 to 7.
            return color >> 12 & 7;
        }

        public void DestroyObject()
        {
            obj?.Destroy();
            obj = null;
            // ObjId -1 means no object, as in the field default; setting it through the property
            // marks the tile dirty.
            ObjId = -1;
        }
    }
}
