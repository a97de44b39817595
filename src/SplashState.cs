/*
 * Splash screen: a logo rises from the bottom edge while a sound cue plays, holds for a second,
 * then sinks while the shared fade is raised. Once the logo is gone and the fade has finished,
 * getTransition hands over to "load_settings".
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MrBeatLoop {
    class SplashState : State {
        private PersistentData m_persistentData;
        private bool m_upDone;
        private bool m_done;
        private bool m_waitDone;
        private double m_offset;
        private double m_wait;
        private Texture2D m_texture;
        public SplashState(PersistentData persistentData) {
            m_persistentData = persistentData;
            m_texture = m_persistentData.getContentManager().Load<Texture2D>("gfx\\wwlogo");
        }

        /// <summary>
        /// Resets the animation, with one second of hold time, and starts the splash cue each time
        /// the state is entered.
        /// </summary>
        public override void enter() {
            m_offset = 0.0;
            m_upDone = false;
            m_done = false;
            m_wait = 1.0;
            m_persistentData.getAudioHandler().playCue("wwrx");
        }
        public override void exit() {
        }
        /// <summary>
        /// The offset is how many pixels of the logo show above y = 720, and it moves at 256 px/s.
        /// A 256-pixel-tall texture would take one second to rise fully.
        /// </summary>
        public override void update(double deltaTime) {
            if (m_upDone){
                m_wait-=deltaTime;
                if (m_wait < 0.0)
                    m_waitDone = true;
            }
            // Sinking starts only after the hold runs out. The fade target is set on every sinking
            // frame, and m_done waits until the offset drops below zero.
            if (m_waitDone) {
                m_offset -= 256.0*deltaTime;
                m_persistentData.setFadeTarg(1.0);
                if (m_offset < 0.0) {
                    m_done = true;
                }
            } else {
                m_offset += 256.0 * deltaTime;
                // The offset is clamped to the texture height, so the logo stops with its bottom
                // edge at y = 720.
                if (m_offset > m_texture.Height){
                    m_offset = m_texture.Height;
                    m_upDone = true;
                }
            }
        }
        public override String getTransition() {
            if (m_done && m_persistentData.isFaded())
                return "load_settings";
            else
                return null;
        }
        public override String getName() {
            return "splash";
        }
        public override void draw() {
            m_persistentData.getDevice().Clear(Color.White);
            m_persistentData.getSpriteBatch().Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            // The logo is centred on x = 640, and its top sits m_offset pixels above y = 720.
            m_persistentData.getSpriteBatch().Draw(m_texture, new Vector2(640 - m_texture.Width / 2, (float)(720.0 - m_offset)), Color.White);
            m_persistentData.getSpriteBatch().End();
        }
    }
}
