/*
 * Draws a filled rectangle with a textured border of a given thickness, all tinted by one colour.
 * The constructor loads every texture it needs through the shared content manager. Each draw call
 * then runs its own sprite batch: the fill covers the inner rectangle, four edge strips sit just
 * outside it, and a rotated corner tile covers each square where two strips meet.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MrBeatLoop {
    class Box {

        private Texture2D m_cornerTex;
        private Texture2D[] m_edgeTex = new Texture2D[4];
        private Texture2D m_fillTex;

        private Vector2 m_topLeft;
        private Vector2 m_botRight;
        private Vector2 m_borderThickness;
        private PersistentData m_persistentData;

        public Box(Vector2 topLeft, Vector2 botRight, Vector2 thickness, PersistentData persistentData) {
            m_topLeft = topLeft;
            m_botRight = botRight;
            m_borderThickness = thickness;
            m_persistentData = persistentData;

            // The edge textures are indexed by side in draw: 0 is left, 1 is right, 2 is bottom
            // and 3 is top.
            m_cornerTex = m_persistentData.getContentManager().Load<Texture2D>("gfx\\corner");
            m_edgeTex[0] = m_persistentData.getContentManager().Load<Texture2D>("gfx\\side");
            m_edgeTex[1] = m_persistentData.getContentManager().Load<Texture2D>("gfx\\sidea");
            m_edgeTex[2] = m_persistentData.getContentManager().Load<Texture2D>("gfx\\sideb");
            m_edgeTex[3] = m_persistentData.getContentManager().Load<Texture2D>("gfx\\sidec");
            m_fillTex = m_persistentData.getContentManager().Load<Texture2D>("gfx\\fill");
        }
        /// <summary>
        /// Opens and closes its own Begin/End pair on the shared SpriteBatch, so it must not be
        /// called while another batch on it is open. NonPremultiplied blending lets the alpha of
        /// drawCol fade the whole box.
        /// </summary>
        public void draw(Color drawCol) {
            m_persistentData.getSpriteBatch().Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            // The fill covers only the interior: topLeft (100,50) and botRight (300,150) give a
            // 200x100 rectangle at (100,50). Fractional coordinates are truncated before
            // subtracting.
            m_persistentData.getSpriteBatch().Draw(m_fillTex,
                new Rectangle((int)m_topLeft.X, (int)m_topLeft.Y, (int)m_botRight.X - (int)m_topLeft.X, (int)m_botRight.Y - (int)m_topLeft.Y), drawCol);
            // The top strip ends at topLeft.Y and is thickness.Y tall, so the border grows
            // outward. The bottom strip starts at botRight.Y, and the side strips are thickness.X
            // wide.
            m_persistentData.getSpriteBatch().Draw(m_edgeTex[3],
                new Rectangle((int)m_topLeft.X, (int)m_topLeft.Y - (int)m_borderThickness.Y, (int)m_botRight.X - (int)m_topLeft.X, (int)m_borderThickness.Y), drawCol);
            m_persistentData.getSpriteBatch().Draw(m_edgeTex[2],
                new Rectangle((int)m_topLeft.X, (int)m_botRight.Y, (int)m_botRight.X - (int)m_topLeft.X, (int)m_borderThickness.Y), drawCol);
            m_persistentData.getSpriteBatch().Draw(m_edgeTex[0],
                new Rectangle((int)m_topLeft.X - (int)m_borderThickness.X, (int)m_topLeft.Y, (int)m_borderThickness.X, (int)m_botRight.Y - (int)m_topLeft.Y), drawCol);
            m_persistentData.getSpriteBatch().Draw(m_edgeTex[1],
                new Rectangle((int)m_botRight.X, (int)m_topLeft.Y, (int)m_borderThickness.X, (int)m_botRight.Y - (int)m_topLeft.Y), drawCol);
            // The rectangle's X,Y marks where texture point (16,16) lands, and the rotation turns
            // the tile around that point. Each corner position is pushed outward by half the
            // thickness: topLeft (100,100) with thickness (20,20) puts the pivot at (90,90), the
            // middle of the 80..100 corner square. The rotations 0, π/2, π and 3π/2 turn one tile
            // to face each corner.
            m_persistentData.getSpriteBatch().Draw(m_cornerTex,
                new Rectangle((int)m_topLeft.X - (int)(m_borderThickness.X*0.5), (int)m_topLeft.Y - (int)(m_borderThickness.Y*0.5), (int)m_borderThickness.X, (int)m_borderThickness.Y), null, drawCol, 0.0f, new Vector2(16.0f, 16.0f), SpriteEffects.None, 0.0f);
            m_persistentData.getSpriteBatch().Draw(m_cornerTex,
                new Rectangle((int)m_botRight.X + (int)(m_borderThickness.X * 0.5), (int)m_topLeft.Y - (int)(m_borderThickness.Y * 0.5), (int)m_borderThickness.X, (int)m_borderThickness.Y), null, drawCol, (float)Math.PI*0.5f, new Vector2(16.0f, 16.0f), SpriteEffects.None, 0.0f);
            m_persistentData.getSpriteBatch().Draw(m_cornerTex,
                new Rectangle((int)m_botRight.X + (int)(m_borderThickness.X * 0.5), (int)m_botRight.Y + (int)(m_borderThickness.Y * 0.5), (int)m_borderThickness.X, (int)m_borderThickness.Y), null, drawCol, (float)Math.PI, new Vector2(16.0f, 16.0f), SpriteEffects.None, 0.0f);
            m_persistentData.getSpriteBatch().Draw(m_cornerTex,
                new Rectangle((int)m_topLeft.X - (int)(m_borderThickness.X * 0.5), (int)m_botRight.Y + (int)(m_borderThickness.Y * 0.5), (int)m_borderThickness.X, (int)m_borderThickness.Y), null, drawCol, (float)Math.PI*1.5f, new Vector2(16.0f, 16.0f), SpriteEffects.None, 0.0f);
            m_persistentData.getSpriteBatch().End();

        }
    }
}
