using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MrBeatLoop
{
    /// <summary>
    /// Holds what a title-safe-area overlay draws with: the viewport's title-safe rectangle and a
    /// plain white texture.
    /// </summary>
    class SafeArea
    {
        private Rectangle m_titleSafeArea;
        private Texture2D m_texture;

        public void LoadGraphicsContent(GraphicsDevice device)
        {
            m_titleSafeArea = device.Viewport.TitleSafeArea;
            m_texture = new Texture2D(device, 1, 1);
            m_texture.SetData(new Color[] { Color.White });
        }
    }
}
