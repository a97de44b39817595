/*
 * Holds one loop's note grid, a 16 by 16 by 12 array of NoteState indexed by instrument, beat and
 * note, plus a tempo that starts at 120 BPM. The constructor sets every cell to eOff; set and get
 * then read and write single cells directly, and isEmpty reports whether any cell has been set to
 * something other than eOff since construction.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace MrBeatLoop
{
    class Loop
    {
        public Loop(PersistentData persistentData)
        {
            m_persistentData = persistentData;

            for (int instrument = 0; instrument < 16; instrument++)
            {
                for (int beat = 0; beat < 16; beat++)
                {
                    for (int note = 0; note < 12; note++)
                    {
                        m_noteOn[instrument,beat,note] = NoteState.eOff;

                    }
                }
            }
        }

        

        public enum NoteState
        {
            eOn,
            eOff,
            eHold
        }



        public void set (int instrument, int beat, int note, NoteState val)
        {
            m_noteOn[instrument, beat, note] = val;
            // Emptiness only moves one way: setting cells back to eOff never makes m_empty true
            // again, even if the whole grid ends up off.
            if (val != NoteState.eOff)
            {
                m_empty = false;
            }
        }

        public NoteState get (int instrument, int beat, int note)
        {
            return  m_noteOn[instrument, beat, note];
        }


        public bool isEmpty ()
        {
            return m_empty;
        }

        public double getBPM ()
        {
            return m_bpm;
        }

        public void setBPM (double bpm)
        {
            m_bpm = bpm;
        }

        
        private PersistentData m_persistentData;
        /// <summary>
        /// Indices outside 0–15, 0–15 and 0–11 throw IndexOutOfRangeException from set and get.
        /// </summary>
        private NoteState[, ,] m_noteOn = new NoteState[16, 16, 12];

        private bool m_empty = true;

        private double m_bpm = 120;
    }
}
