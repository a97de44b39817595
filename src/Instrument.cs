/*
 * Holds one instrument's look (colour, name, texture loaded from gfx\ plus the prefix) and its
 * twelve note cue names built from the same prefix. It plays and stops notes through the
 * AudioHandler and keeps at most one live cue per note slot.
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
    class Instrument {

        private Color m_color;
        private String m_name;
        private Boolean m_stopOnEmpty;
        private Boolean m_allowHold;
        private Texture2D m_texture;

        /// <summary>
        /// Slot 0 is B and slot 11 is C, so the note names run downward as the index rises. The
        /// valid note range is 0 to 11.
        /// </summary>
        private String[] noteCueName = new String[12];
        private Cue[] m_cue = new Cue[12];


        public Instrument(String prefix, Color color, String name, Boolean stopOnEmpty, Boolean allowHold, ContentManager content) {
            m_color = color;
            m_name = name;
            m_stopOnEmpty = stopOnEmpty;
            m_allowHold = allowHold;

            // With prefix "p", note 2 plays cue "p-A" and note 11 plays "p-C".
            noteCueName[11] = prefix + "-C";
            noteCueName[10] = prefix + "-CS";
            noteCueName[9] = prefix + "-D";
            noteCueName[8] = prefix + "-DS";
            noteCueName[7] = prefix + "-E";
            noteCueName[6] = prefix + "-F";
            noteCueName[5] = prefix + "-FS";
            noteCueName[4] = prefix + "-G";
            noteCueName[3] = prefix + "-GS";
            noteCueName[2] = prefix + "-A";
            noteCueName[1] = prefix + "-AS";
            noteCueName[0] = prefix + "-B";
            m_texture = content.Load<Texture2D>(@"gfx\"+prefix);
      
        }

        public Texture2D getTexture() {
            return m_texture;
        }

        public Color getColor() {
            return m_color;
        }
    
        public String getName() {
            return m_name;
        }

        public Boolean allowHold() {
            return m_allowHold;
        }

        /// <summary>
        /// Any cue already held for this note is disposed before a new one is started, so repeated
        /// presses never stack more than one cue per slot.
        /// </summary>
        public void playNote(int note, AudioHandler audioHandler) {
            if (m_cue[note] != null)
                m_cue[note].Dispose();
            m_cue[note] = null;
            m_cue[note] = audioHandler.playCue(noteCueName[note]);
        }

        /// <summary>
        /// Only instruments built with stopOnEmpty cut a note immediately. For the others this does
        /// nothing, and the cue stays held until the next playNote on that slot replaces it.
        /// </summary>
        public void stopNote(int note, AudioHandler audioHandler) {
            if (m_stopOnEmpty) {
                if (m_cue[note] != null) {
                    m_cue[note].Stop(AudioStopOptions.Immediate);
                    m_cue[note].Dispose();
                }
                m_cue[note] = null;
            }
        }


    }
}
