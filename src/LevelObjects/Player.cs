/*
 * Player is a PlayerBase whose constructor passes 1 as its third argument.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using tainicom.Aether.Physics2D.Common;

namespace CircuitCracker.LevelObjects
{
    class Player : PlayerBase
    {
        public Player(LevelTile placedOn, int id) : base(placedOn, id, 1) { }
    }
}
