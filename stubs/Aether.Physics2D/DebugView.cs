// Part of the small stand-in replacement for Aether.Physics2D written for this game.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using tainicom.Aether.Physics2D.Dynamics;

namespace tainicom.Aether.Physics2D.Diagnostics
{
    // Outlines every enabled fixture: static ones green, dynamic ones blue, sensors yellow.
    public class DebugView
    {
        private readonly World world;
        private readonly List<VertexPositionColor> lines = new List<VertexPositionColor>();
        private GraphicsDevice device;
        private BasicEffect effect;

        public DebugView(World world) => this.world = world;

        /// <summary>
        /// content is ignored here, so no font is loaded; Aether's view loads its text font through
        /// content.
        /// </summary>
        public void LoadContent(GraphicsDevice device, ContentManager content, object userData = null)
        {
            this.device = device;
            effect = new BasicEffect(device) { VertexColorEnabled = true };
        }

        public void RenderDebugData(ref Matrix projection)
        {
            if (effect == null)
                return;
            lines.Clear();
            foreach (Body body in world.bodies)
            {
                if (!body.enabled)
                    continue;
                Color color = body.fixture.IsSensor ? Color.Yellow : body.bodyType == BodyType.Static ? Color.LimeGreen : Color.DeepSkyBlue;
                foreach (Vector2 end in body.fixture.Outline())
                    lines.Add(new VertexPositionColor(new Vector3(end, 0), color));
            }
            if (lines.Count == 0)
                return;
            effect.Projection = projection;
            effect.View = Matrix.Identity;
            effect.World = Matrix.Identity;
            device.BlendState = BlendState.AlphaBlend;
            device.DepthStencilState = DepthStencilState.None;
            VertexPositionColor[] vertices = lines.ToArray();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawUserPrimitives(PrimitiveType.LineList, vertices, 0, vertices.Length / 2);
            }
        }
    }
}
