/*
 * A tile object that shows a clickable button linking to another level, whose file name is stored
 * in the tile's objData. The link starts locked, unlocks once any of the tile's four signal inputs
 * is nonzero, and becomes completed when the linked level has been cleared; completion also makes
 * the tile a signal source. In the editor the target level is chosen with a file dialog.
 */
using System.IO;
using System.Windows.Forms;
using CircuitCracker.UI;

namespace CircuitCracker.LevelObjects
{
    class LevelLink : LevelObject
    {
        LevelButton button;
        bool locked = true;
        bool hasCompleted;

        public LevelLink(LevelTile placedOn, int id) : base(placedOn, id, Sprites.None)
        {
            // Both lambdas read placedOn.objData when they are invoked, not when they are created,
            // so a name assigned later in EditorInit is still used for loading and for the
            // thumbnail.
            button = new LevelButton(
                placedOn.pos,
                Sprites.LevelLinkLocked,
                null,
                () => LevelManager.instance.LinkLoadLevel(placedOn.objData),
                () => LevelManager.instance.RenderThumbnail(placedOn.pos, placedOn.objData),
                CommonUI.HideTooltip);
            button.SetDisabled(true);

            // A null objData skips the cleared check, so the link stays locked.
            if (placedOn.objData != null && Stats.HasClearedLevel(placedOn.objData))
                Complete();
        }

        public override void EditorInit()
        {
            using (OpenFileDialog file = new OpenFileDialog())
            {
                file.Filter = "level files (*.level)|*.level";
                var result = file.ShowDialog();
                // Cancelling the dialog removes the just-placed object from its tile again.
                if (result == DialogResult.OK)
                {
                    // Only the file name without folder or extension is kept as the link target.
                    placedOn.objData = Path.GetFileNameWithoutExtension(file.FileName);
                    if (Stats.HasClearedLevel(placedOn.objData))
                        Complete();
                }
                else
                    placedOn.DestroyObject();
            }
        }

        public override void Destroy()
        {
            button.Destroy();
            base.Destroy();
        }

        public void Complete()
        {
            button.SetSpriteRect(Sprites.LevelLinkComplete);
            button.SetDisabled(false);
            // Only a completed link marks its tile as a signal source; Unlock leaves this flag
            // untouched.
            placedOn.source = true;
            locked = false;
            hasCompleted = true;
        }

        public void Lock()
        {
            button.SetSpriteRect(Sprites.LevelLinkLocked);
            button.SetDisabled(true);
            placedOn.source = false;
            locked = true;
            hasCompleted = false;
        }

        /// <summary>
        /// Unlocking shows the button and enables it but leaves hasCompleted false and the tile not
        /// a source.
        /// </summary>
        void Unlock()
        {
            button.SetSpriteRect(Sprites.LevelLinkUnlocked);
            button.SetDisabled(false);
            locked = false;
        }

        public override void FixedUpdate()
        {
            // Completed or already unlocked links skip the scan; the first input side with a
            // nonzero signal unlocks it. Nothing here locks it again when the signal goes away.
            if (!hasCompleted && locked)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (placedOn.signalStrength[i] != 0)
                    {
                        Unlock();
                        return;
                    }
                }
            }
        }
    }
}
