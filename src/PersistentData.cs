/*
 * Bundles what the game states share: the graphics device, its own SpriteBatch, the content
 * manager, the audio handler, an input wrapper, fonts and controller textures loaded once in the
 * constructor, the chosen storage device, a quit flag and a full-screen fade. States set a fade
 * target, the game loop calls update each frame to move the current fade toward it, and drawFade
 * paints the overlay after everything else. isFaded tells states when the fade has settled, so
 * they can hold their transitions until then.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
namespace MrBeatLoop
{
    class PersistentData
    {
        // Graphics
        private GraphicsDevice m_device;
        private SpriteBatch m_spriteBatch;



       private ContentManager m_contentManager;
        // Audio
        private AudioHandler m_audioHandler;

        // Input
        private InputWrapper m_inputWrapper;

        private SpriteFont m_font12;
        private SpriteFont m_font14;
        private SpriteFont m_font24;
        private Texture2D m_rightStickTex;
        private Texture2D m_leftStickTex;
        private Texture2D m_dpadTex;
        private Texture2D m_aButtonTex;
        private Texture2D m_xButtonTex;
        private Texture2D m_bButtonTex;
        private Texture2D m_fadeTex;

        // Storage
        private StorageDevice m_storageDevice;

        // Fade
        private double m_fade;
        /// <summary>
        /// Opacity that m_fade moves toward: 0 leaves the screen clear, 1 covers it in opaque
        /// white.
        /// </summary>
        private double m_fadeTarg;
        /// <summary>
        /// Set by quit and read by the game loop each update, which calls Exit once it is true;
        /// nothing sets it back to false.
        /// </summary>
        private bool m_shouldQuit;

        public PersistentData(ContentManager content, GraphicsDevice device, AudioHandler audio) :base()
        {
            m_shouldQuit = false;
            m_device = device;
            
            // A SpriteBatch separate from the one Game1 creates, handed to states through
            // getSpriteBatch and also used by drawFade.
            m_spriteBatch = new SpriteBatch (device);

            m_contentManager = content;
            
            m_audioHandler = audio;
            
            m_inputWrapper = new InputWrapper();

            // Load some of the content we need that is constant throughtout the app
            m_font12 = content.Load<SpriteFont>("Font12");
            m_font14 = content.Load<SpriteFont>("Font14");
            m_font24 = content.Load<SpriteFont>("Font24");
            m_rightStickTex = content.Load<Texture2D>("gfx\\xboxControllerRightThumbstick");
            m_leftStickTex = content.Load<Texture2D>("gfx\\xboxControllerLeftThumbstick");
            m_dpadTex = content.Load<Texture2D>("gfx\\xboxControllerDPad");
            m_aButtonTex = content.Load<Texture2D>("gfx\\xboxControllerButtonA");
            m_xButtonTex = content.Load<Texture2D>("gfx\\xboxControllerButtonX");
            m_bButtonTex = content.Load<Texture2D>("gfx\\xboxControllerButtonB");
            // A texture stretched over the whole screen by drawFade and tinted white with alpha
            // m_fade.
            m_fadeTex = content.Load<Texture2D>("gfx\\whitepix");

            m_fade = 0.0;
            m_fadeTarg = 0.0;
            
        }

        /// <summary>
        /// Should quit 
        /// </summary>
        /// <returns><c>true</c> if this instance should quit; otherwise, <c>false</c>.</returns>
        public bool shouldQuit ()
        {
            return m_shouldQuit;
        }

        /// <summary>
        /// Allows quit
        /// </summary>
        public void quit()
        {
            m_shouldQuit = true;
        }

        /// <summary>
        /// Gets the storage device.
        /// </summary>
        /// <returns>The storage device.</returns>
        public StorageDevice getStorageDevice ()
        {
            // Stays null until setStorageDevice is called; SaveMenuState checks it for null and
            // IsConnected before saving.
            return m_storageDevice;
        }

        /// <summary>
        /// Sets the storage device.
        /// </summary>
        /// <param name="device">Device.</param>
        public void setStorageDevice (StorageDevice device)
        {
            m_storageDevice = device;
        }

        /// <summary>
        /// Gets the right stick tex.
        /// </summary>
        /// <returns>The right stick tex.</returns>
        public Texture2D getRightStickTex ()
        {
            return m_rightStickTex;
        }
        /// <summary>
        /// Gets the left stick tex.
        /// </summary>
        /// <returns>The left stick tex.</returns>
        public Texture2D getLeftStickTex ()
        {
            return m_leftStickTex;
        }

        public Texture2D getDpadTex ()
        {
            return m_dpadTex;
        }

        public Texture2D getAButtonTex ()
        {
            return m_aButtonTex;
        }

        public Texture2D getXButtonTex ()
        {
            return m_xButtonTex;
        }

        public Texture2D getBButtonTex ()
        {
            return m_bButtonTex;
        }

        public void setFadeTarg (double fadeTarg)
        {
            m_fadeTarg = fadeTarg;
        }

        public InputWrapper getInputWrapper ()
        {
            return m_inputWrapper;
        }

        public AudioHandler getAudioHandler ()
        {
            return m_audioHandler;
        }

        public GraphicsDevice getDevice ()
        {
            return m_device;
        }

        public SpriteBatch getSpriteBatch ()
        {
            return m_spriteBatch;
        }

        public ContentManager getContentManager ()
        {
            return m_contentManager;
        }

        public SpriteFont getFont12 ()
        {
            return m_font12;
        }

        
        public SpriteFont getFont14 ()
        {
            return m_font14;
        }

        public SpriteFont getFont24 ()
        {
            return m_font24;
        }

        public void drawFade ()
        {
            m_spriteBatch.Begin (SpriteSortMode.Deferred, BlendState.NonPremultiplied);
			// The rectangle is fixed at 1280×720, the back buffer size Game1 asks for. With m_fade
			// at 0 the quad is fully transparent, at 1 it hides everything beneath it.
			m_spriteBatch.Draw(m_fadeTex, new Rectangle(0, 0, 1280, 720), new Color(Color.White, (float)m_fade));
            m_spriteBatch.End ();
        }

        public bool isFaded ()
        {
            // Exact equality works because update clamps m_fade onto m_fadeTarg instead of
            // stopping just short of it.
            return (m_fadeTarg == m_fade);

        }

        /// <summary>
        /// Moves m_fade toward the target at one unit per second. For example, going from 0 to 1
        /// with deltaTime 0.016 takes 63 frames, about one second, and the final step is clamped to
        /// exactly 1.
        /// </summary>
        public void update (double deltaTime)
        {
            if (m_fadeTarg < m_fade)
            {
                m_fade -= deltaTime;
                // Clamping stops overshoot, which would otherwise make the fade flicker around the
                // target and keep isFaded from ever becoming true.
                if (m_fade < m_fadeTarg)
                {
                    m_fade = m_fadeTarg;
                }
            }
            else if (m_fadeTarg > m_fade)

            {
                m_fade += deltaTime;
                if (m_fade > m_fadeTarg)
                {
                    m_fade = m_fadeTarg;
                }


            }


        }
    }
}
