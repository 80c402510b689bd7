// Part of the small stand-in replacement for Aether.Physics2D written for this game.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace tainicom.Aether.Physics2D.Common
{
    public class Vertices : List<Vector2>
    {
        public Vertices(IEnumerable<Vector2> vertices) : base(vertices)
        {
        }
    }
}
