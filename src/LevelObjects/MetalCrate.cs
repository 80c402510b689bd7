/*
 * A pushable crate with an octagonal collider that can be destroyed and teleported: damage plays a
 * sound and dissolves it, and teleporting out and back in runs the matching effects with a 0.4
 * duration.
 */
using tainicom.Aether.Physics2D.Common;
using tainicom.Aether.Physics2D.Dynamics;

namespace CircuitCracker.LevelObjects
{
    class MetalCrate : Moveable, IDamageable, ITeleportable
    {
        public MetalCrate(LevelTile placedOn, int id) : base(placedOn, id, Sprites.CrateMetal, new Vertices(Utilities.ConstructOctogonal(0.48f, 0.32f)), 1.2f)
        {
            sprite.SetSortOrder(0.76f);
            Pushable = true;
        }

        public void Damage()
        {
            AudioManager.PlayEffect(SoundEffects.crateDestroy, 1, true);
            Dissolve(0.4f);
        }

        public void TeleportAdd()
        {
            // No completion callback is passed, because the crate has no movement state to
            // restore.
            Materialize(0.4f, null);
        }

        public void TeleportRemove()
        {
            Teleport(0.4f);
        }
    }
}
