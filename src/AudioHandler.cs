/*
 * Loads one XACT audio project (engine settings, sound bank and wave bank) when constructed, then
 * plays named cues from it for callers such as the splash screen and the instruments.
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
    class AudioHandler {

        private AudioEngine m_engine;
        private SoundBank m_soundBank;
        private WaveBank m_waveBank;

        public AudioHandler() {
            m_engine = new AudioEngine(@"Content\audio\audio.xgs");
            m_soundBank = new SoundBank(m_engine, @"Content\audio\audio.xsb");
            m_waveBank = new WaveBank(m_engine, @"Content\audio\audio.xwb");
        }
        /// <summary>
        /// Each call gets a new cue from the sound bank and starts it; the cue is returned so the
        /// caller can stop or dispose it later, as Instrument does per note.
        /// </summary>
        public Cue playCue(String cueName) {
            Cue retVal = m_soundBank.GetCue(cueName);
            retVal.Play();
            return retVal;

        }

    }
}
