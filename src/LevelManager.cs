using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using tainicom.Aether.Physics2D.Dynamics;
using CircuitCracker.LevelObjects;
using CircuitCracker.UI;

namespace CircuitCracker
{
    class LevelManager
    {
        public static LevelManager instance;
        public readonly Point levelSize = new Point(32, 16);
        public LevelTile[,] levelMap;

        WireLogic wireLogic;
        TilePlacer tilePlacer;
        LevelRenderer levelRenderer;
        LevelButton[] menuItems;

        string directory;
        string currentLevel;
        List<LevelObject>[] levelObjects;
        List<string> previousLevels = new List<string>();

        public LevelManager(WireLogic wireLogic, TilePlacer tilePlacer, LevelRenderer levelRenderer)
        {
            this.wireLogic = wireLogic;
            this.tilePlacer = tilePlacer;
            this.levelRenderer = levelRenderer;
            levelMap = new LevelTile[levelSize.X, levelSize.Y];

            // One list per object type; AddToUpdateList indexes by obj.id, so every id must be
            // below TilePlacer.objectTypes.Length.
            levelObjects = new List<LevelObject>[TilePlacer.objectTypes.Length];
            for (int i = 0; i < levelObjects.Length; i++)
                levelObjects[i] = new List<LevelObject>();

            instance = this;

            directory = AppDomain.CurrentDomain.BaseDirectory;
            // Buttons sit in row -1 above the map. With width 32 the last two sit at x 28 and 31.
            menuItems = new LevelButton[] {
                new LevelButton(new Point(0,-1), Sprites.Back, null, delegate
                {
                    LoadPreviousLevel();
                    ShowPreviousThumb();
                }, ShowPreviousThumb, null),
                new LevelButton(new Point(3,-1), Sprites.Reset, "Reset (R)", ResetLevel, null, null),
                new LevelButton(new Point(levelSize.X - 4,-1), Sprites.Options, "Settings", Game.settings.Show, null, null),
                new LevelButton(new Point(levelSize.X - 1,-1), Sprites.Exit, "Quit", Game.Quit, null, null)
            };
            // The map must be filled before InitLevel hands it to the placer, renderer and wire
            // logic.
            for (int x = 0; x < levelSize.X; x++)
                for (int y = 0; y < levelSize.Y; y++)
                    levelMap[x, y] = new LevelTile(x, y);
            InitLevel();
        }

        public void AddToUpdateList(LevelObject obj) => levelObjects[obj.id].Add(obj);
        public void RemoveFromUpdateList(LevelObject obj) => levelObjects[obj.id].Remove(obj);

        public void ResetLevel()
        {
            AudioManager.PlayEffect(SoundEffects.reset, 1.0f, true, false);
            Stats.AddReset();
            wireLogic.ResetLogic();
            // disable objects with removing joints
            foreach (LevelTile t in levelMap)
                if (t.obj != null)
                    t.obj.Reset();
            // A zero-length step sits between the two passes, so the world gets an update without
            // advancing time before objects are enabled again.
            Game.world.Step(0.0f);
            // re-enable objects with creating new joints and re-calculating wire states
            foreach (LevelTile t in levelMap)
                if (t.obj != null)
                    t.obj.Enable();
        }

        public void ResetDirtyStates()
        {
            foreach (LevelTile t in levelMap)
                t.ResetDirty();
        }

        public void UpdateObjects()
        {
            // Objects update grouped by type index. FixedUpdate must not add to or remove from the
            // list being enumerated, or the foreach throws.
            for (int i = 0; i < levelObjects.Length; i++)
                foreach (LevelObject obj in levelObjects[i])
                    if (obj.enabled)
                        obj.FixedUpdate();
        }

        void InitLevel()
        {
            tilePlacer.InitTilePlacer(levelMap, levelSize, menuItems);
            levelRenderer.InitLevelRenderer(levelMap, levelSize);
            wireLogic.InitWireLogic(levelMap);

            // The Back button is usable only while there is link history.
            menuItems[0].SetDisabled(!CanLoadPrevious());

            LevelObject.completed = false;
        }

        public void CompleteLevel()
        {
            Stats.LevelCleared();
            CommonUI.ShowTitle("Level Cleared", 2.0f, CompleteLevelAfter);
        }

        void CompleteLevelAfter()
        {
            // With no history, the player stays on the cleared level.
            if (CanLoadPrevious())
                LoadPreviousLevel();
        }

        public void LoadLevel(string path, bool fromLevel)
        {
            if(!File.Exists(path))
                return;
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                // Later links and thumbnails resolve level names against this folder.
                directory = Path.GetDirectoryName(path);
                string levelname = Path.GetFileNameWithoutExtension(path);
                LoadLevel(fs, levelname, fromLevel);
            }
        }

        void LoadLevel(Stream level, string levelname, bool fromLevel)
        {
            Stats.ChangeLevel(levelname);
            // Only loads reached through a link keep the back history; any other load starts a
            // fresh one.
            if (!fromLevel)
                previousLevels.Clear();
            currentLevel = levelname;
            tilePlacer.ClearObjects();
            levelMap = GetLevelMap(level);

            InitLevel();
        }

        LevelTile[,] GetLevelMap(Stream level)
        {
            LevelTile[,] newMap = new LevelTile[levelSize.X, levelSize.Y];
            // Layout, repeated for each tile with x outer and y inner: ushort Wire, ushort Color,
            // sbyte ObjId, byte flags, and then a string only when flags bit 0 is set. Files must
            // keep this order and tile count, or every later field is read shifted.
            using (DeflateStream decompress = new DeflateStream(level, CompressionMode.Decompress))
            using (BinaryReader reader = new BinaryReader(decompress))
            {
                for (int x = 0; x < levelSize.X; x++)
                    for (int y = 0; y < levelSize.Y; y++)
                    {
                        LevelTile t = new LevelTile(x, y)
                        {
                            Wire = reader.ReadUInt16(),
                            Color = reader.ReadUInt16(),
                            ObjId = reader.ReadSByte()
                        };
                        t.tmpWire = t.Wire;
                        // Flags bits: 0 means objData follows, 1 is Wall, 2-5 are Gate, 6-7 are
                        // ObjFacing. Example: 0x47 gives data present, wall, gate 1, facing 1.
                        int flags = reader.ReadByte();
                        t.Gate = (Gate)((flags >> 2) & 0xf);
                        t.Wall = (flags & 2) != 0;
                        t.ObjFacing = flags >> 6;
                        if((flags & 1) != 0)
                            t.objData = reader.ReadString();
                        // A gate's facing comes from the low four wire bits. Only a single set bit
                        // (1, 2, 4, 8 giving facing 0-3) assigns it; any other value leaves
                        // GateFacing unchanged.
                        if (t.Gate != 0)
                        {
                            switch (t.Wire & 0xf)
                            {
                                case 0:
                                    break;
                                case 1:
                                    t.GateFacing = 0;
                                    break;
                                case 2:
                                    t.GateFacing = 1;
                                    break;
                                case 4:
                                    t.GateFacing = 2;
                                    break;
                                case 8:
                                    t.GateFacing = 3;
                                    break;
                            }
                        }
                        newMap[x, y] = t;
                    }
            }
            return newMap;
        }

        /// <summary>
        /// Unlocks (or locks) all level links in the current level
        /// </summary>
        /// <param name="unlock">Unlock mode. False locks all again.</param>
        public void UnlockAll(bool unlock)
        {
            // reset level so that deleted walls are removed again
            // this avoids leftover artifacts from deleted walls having lingering fixture (invisible collision shapes)
            // but has the downside that a level can be finished by just resetting after unlocking most levels
            if (!unlock)
                ResetLevel();

            foreach (LevelTile t in levelMap)
            {
                LevelLink ll = t.obj as LevelLink;
                if (ll != null)
                {
                    if (unlock)
                        ll.Complete();
                    else
                        ll.Lock();
                }
            }
        }

        public void RenderThumbnail(Point pos, string levelname)
        {
            string path = Path.Combine(directory, levelname + ".level");

            // The name tooltip sits just below the button, and the image uses the y position just
            // above it.
            Point posT = LevelRenderer.WorldToScreenPos(pos.ToVector2() + new Vector2(-0.5f, 0.75f)).ToPoint();
            int posTY = (int)LevelRenderer.WorldToScreenPos(pos.ToVector2() + new Vector2(0, -0.75f)).Y;
            // A missing file shows only the name; otherwise the whole level is decompressed and
            // rendered on every call.
            if(!File.Exists(path))
            {
                CommonUI.ShowTooltip(levelname, posT);
                return;
            }
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                LevelTile[,] map = GetLevelMap(fs);
                Texture2D thumb = levelRenderer.RenderThumbnail(map);
                CommonUI.ShowImageTooltip(levelname, thumb, thumb.Bounds, posT, posTY);
            }
        }

        public void RenderThumbnailPrevious(Point pos)
        {
            if (CanLoadPrevious())
                RenderThumbnail(pos, previousLevels[previousLevels.Count - 1]);
        }

        public void LinkLoadLevel(string levelname)
        {
            // History is capped just past 500 entries; beyond that, links are ignored without a
            // message.
            if (previousLevels.Count > 500)
                return;
            string path = Path.Combine(directory, levelname + ".level");
            if (File.Exists(path))
            {
                // Recorded before LoadLevel, which overwrites currentLevel.
                previousLevels.Add(currentLevel);
                LoadLevel(path, true);
                CommonUI.ShowTitle(levelname);
            }
            else
                CommonUI.ShowDialogBox("Could not find the file for this level in the current directory.");
        }

        public bool CanLoadPrevious() => previousLevels.Count > 0;

        public void LoadPreviousLevel()
        {
            if (previousLevels.Count > 0)
            {
                string name = previousLevels[previousLevels.Count - 1];
                // The entry is popped before loading, so if its file is gone it is dropped and the
                // current level stays loaded.
                previousLevels.RemoveAt(previousLevels.Count - 1);
                string fullPath = Path.Combine(directory, name + ".level");
                LoadLevel(fullPath, true);
            }
        }

        private void ShowPreviousThumb() => RenderThumbnailPrevious(new Point(0, -1));
    }
}
