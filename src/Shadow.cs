/*
 * Builds one-pixel-wide vertical gradient textures that fade from translucent black to
 * transparent, caches one per height, and draws them stretched over a game element's bounds. A
 * Shadow fetches its texture once at construction, and the static Dispose releases every cached
 * texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace EMMA
{
    internal class ShadowTexture : Texture2D
    {
        private static IDictionary<int, ShadowTexture> instances = new Dictionary<int, ShadowTexture>();

        private ShadowTexture(GraphicsDevice graphicsDevice, int height) : base(graphicsDevice, 1, height)
        {
            var data = new Color[height];
            for (var i = 0; i < height; i++)
            {
                // Row 0 gets alpha 0.25, fading smoothly toward zero. Because i/height never
                // reaches 1, the last row stays slightly visible: for height 4, row 2 has t=0.5,
                // giving alpha 0.125.
                data[i] = new Color(0.0f, 0.0f, 0.0f, MathHelper.SmoothStep(0.25f, 0.0f, i / (float)height));
            }
            this.SetData<Color>(data);
        }

        public static ShadowTexture Get(GraphicsDevice graphicsDevice, int height)
        {
            // Shadows of equal height share one texture.
            if (!instances.ContainsKey(height))
            {
                instances[height] = new ShadowTexture(graphicsDevice, height);
            }
            return instances[height];
        }

        public static void Dispose()
        {
            foreach (var s in instances.Values)
            {
                ((GraphicsResource)s).Dispose();
            }
        }
    }

    internal class Shadow : GameElement
    {
        private ShadowTexture texture;
        private SpriteEffects mirror;

        public Shadow(Game game, Rectangle bounds, bool reverse = false) : base(game, bounds)
        {
            // Flipping puts the darkest row at the bottom instead of the top.
            this.mirror = reverse ? SpriteEffects.FlipVertically : SpriteEffects.None;
            this.texture = ShadowTexture.Get(Game.GraphicsDevice, this.bounds.Height);
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // The 1-pixel-wide source is stretched to the bounds width, and Alpha scales the whole
            // gradient.
            spriteBatch.Draw(texture, bounds, texture.Bounds, Color.White * this.Alpha, 0.0f, Vector2.Zero, mirror, 0.0f);
        }
    }
}
