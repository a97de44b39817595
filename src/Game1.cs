using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MrBeatLoop
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        AudioHandler m_audioHandler;

        PersistentData m_persistentData;
        LoopInstrumentBank m_loopBank;

        

        StateManager m_stateMan;

        SafeArea m_safeArea;

		public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            // 1280x720 matches the full-screen rectangle drawn in PersistentData.drawFade.
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;

			Content.RootDirectory = "Content";


            // Guide calls such as the storage selector, the marketplace and the trial check need
            // this component.
            Components.Add(new GamerServicesComponent(this));
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);



            m_audioHandler = new AudioHandler ();
            // PersistentData is built first because the bank and every state take it.
            m_persistentData = new PersistentData (Content, graphics.GraphicsDevice, m_audioHandler);
            m_loopBank = new LoopInstrumentBank (m_persistentData);
           


            // Setup the states


            m_stateMan = new StateManager ();
            // The manager looks states up by getName, and the last match wins, so names must be
            // unique.
            m_stateMan.addState (new SplashState (m_persistentData));
            m_stateMan.addState (new InitialLoadState(m_persistentData, m_loopBank));

            m_stateMan.addState (new LoadNewState (m_persistentData, m_loopBank));
            m_stateMan.addState (new SaveMenuState (m_persistentData, m_loopBank));
            m_stateMan.addState(new PlayEditState (m_loopBank, m_persistentData));
            // Start with splash screen
            m_stateMan.start ("splash");

            m_safeArea = new SafeArea();
            m_safeArea.LoadGraphicsContent(graphics.GraphicsDevice);

        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }


        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // When the game is not active, states and the fade are not advanced.
            if (this.IsActive)
            {
                // The elapsed milliseconds component becomes seconds, so 16 ms gives 0.016.
                m_stateMan.update(gameTime.ElapsedGameTime.Milliseconds / 1000.0f);

                if (m_persistentData.shouldQuit ())
                {
                    // Quit is checked after the states update, so a request made this frame exits
                    // this frame.
                    Exit ();
                }
                // The fade advances after the states, so getTransition sees the previous frame's
                // fade.
                m_persistentData.update(gameTime.ElapsedGameTime.Milliseconds / 1000.0f);
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            m_stateMan.draw ();

            // Draw the fade over the top of everything
            m_persistentData.drawFade();

            base.Draw(gameTime);
        }
    }
}
