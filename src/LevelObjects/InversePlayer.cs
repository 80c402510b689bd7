/*
 * A player whose movement is reversed through direction -1, drawn flipped on both axes and with
 * the invert shader.
 */
using Microsoft.Xna.Framework.Graphics;

namespace CircuitCracker.LevelObjects
{
    class InversePlayer : PlayerBase
    {
        public InversePlayer(LevelTile placedOn, int id) : base(placedOn, id, -1)
        {
            defaultShader = Shader.Invert;
            sprite.effects = SpriteEffects.FlipVertically | SpriteEffects.FlipHorizontally;
            sprite.SetShader(Shader.Invert);
        }
    }
}
