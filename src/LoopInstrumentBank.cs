/*
 * Owns a working loop and a bank of 20 stored loops, and drives the editor's input, drawing and
 * playback. Loop cells are addressed by instrument, step and pitch row, and each holds a
 * NoteState. update moves a 16 by 12 cursor, adjusts tempo, toggles or extends notes for the
 * selected instrument, and advances a beat position that plays or stops notes whenever a new step
 * is reached. startNew or copyFrom set up the working loop. saveToFile and loadToBank move whole
 * loops between bank slots and a binary stream in one fixed cell order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MrBeatLoop
{
    class LoopInstrumentBank
    {
        /// <summary>
        /// Twenty stored slots, created in the constructor. Indexes passed to getLoop, copyFrom,
        /// clearBank, saveToFile and loadToBank must be 0 to 19.
        /// </summary>
        List<Loop> m_loops = new List<Loop>();
        List<Instrument> m_instruments = new List<Instrument>();
        /// <summary>
        /// The working loop that the editor reads and writes. It is a separate Loop object from
        /// every bank slot, so edits reach a slot only through saveToFile.
        /// </summary>
        Loop m_currentLoopData;
        /// <summary>
        /// One entry per pitch row, read as m_blackNote[11 - y] so the bottom grid row uses entry
        /// 0. Empty cells in rows marked true are drawn dark gray, the others light gray.
        /// </summary>
        bool[] m_blackNote;

        int m_currentLoop = 0;
        /// <summary>
        /// Index into m_instruments of the instrument whose notes the grid shows and edits. The
        /// d-pad handling in update keeps it between 0 and Count - 1.
        /// </summary>
        int m_currentInstrument = 0;

        PersistentData m_persistentData = null;

        Texture2D m_hud = null;
        Texture2D m_on = null;
        Texture2D m_light = null;
        Texture2D m_dial = null;
        Texture2D m_needle = null;

        Box m_mainHud = null;
        Box m_instrumentPanel = null;
        Box m_bpmPanel = null;
        Box m_optPanel = null;

        Box m_trialBox = null;

        /// <summary>
        /// Grid cursor: m_x is the step column, 0 to 15, and m_y is the pitch row, 0 to 11.
        /// </summary>
        int m_x = 0;
        int m_y = 0;
        /// <summary>
        /// Left-stick travel per axis. Passing one unit moves the cursor one cell and resets that
        /// axis.
        /// </summary>
        float m_stickTravelX = 0.0f;
        float m_stickTravelY = 0.0f;

        /// <summary>
        /// Playback position in steps, from 0 up to but not including 16. Starting at 15 makes step
        /// 0 the first to sound, once the position wraps.
        /// </summary>
        double m_beatPos = 15;

        /// <summary>
        /// Tempo limits that update clamps to and that the dial maps onto its swing.
        /// </summary>
        double m_beatsPerMinuteLowest = 60.0f;
        double m_beatsPerMinuteHighest = 240.0f;

        /// <summary>
        /// Horizontal scroll of the instrument background in pixels, kept between -1280 and 0 by
        /// update.
        /// </summary>
        int m_offset;

        /// <summary>
        /// Bank slot the working loop came from or was last saved to, or -1 for a new loop.
        /// loadToBank leaves it unchanged.
        /// </summary>
        int m_loadedIndex = -1;

        /// <summary>
        /// Opacity of the trial-mode warning. It is set to 1.0 when a note is refused and reduced
        /// by dt in each update, so it fades out over one second.
        /// </summary>
        double m_trialMessage = 0.0;

        public LoopInstrumentBank( PersistentData persistentData )
        {

            m_blackNote = new bool[] { false, true, false, true, false, false, true, false, true, false, true, false };

            for (int i = 0; i < 20; ++i)
            {
                m_loops.Add(new Loop(persistentData));
            }

            m_persistentData = persistentData;

            m_currentLoopData = new Loop(persistentData);


            // The fifth argument is what allowHold returns for that instrument; canHold and the X
            // button only place eHold notes where it is true.
            m_instruments.Add(new Instrument("INS0", Color.DarkGoldenrod, "Chiptune Bzzz", true, false, persistentData.getContentManager()));
            m_instruments.Add(new Instrument("INS1", Color.DarkRed, "Rubber Bass", true, false, persistentData.getContentManager()));
            m_instruments.Add(new Instrument("INS2", Color.DarkSalmon, "Lounge lizard", true, false, persistentData.getContentManager()));
            m_instruments.Add(new Instrument("INS3", Color.DarkSeaGreen, "Bellarina", false, false, persistentData.getContentManager()));
            
            m_instruments.Add(new Instrument("INS4", Color.Black, "Dark Bass", true, true, persistentData.getContentManager()));
            m_instruments.Add(new Instrument("INS5", Color.Brown, "String thing", true, true, persistentData.getContentManager()));
            m_instruments.Add(new Instrument("INS6", Color.RosyBrown, "Haunting hum", true, true, persistentData.getContentManager()));
            m_instruments.Add(new Instrument("INS7", Color.Pink, "Horrible Buzz", true, true, persistentData.getContentManager()));
            

            // There are eleven instruments in all. Their list position is the instrument index
            // used in every Loop get and set, so changing the order changes which instrument a
            // stored loop's cells belong to.
            m_instruments.Add(new Instrument("INS9", Color.DarkMagenta, "Lo-fi Drums", false, false, persistentData.getContentManager()));
            m_instruments.Add(new Instrument("INS10", Color.DarkOliveGreen, "Percussion", false, false, persistentData.getContentManager()));
            m_instruments.Add(new Instrument("INS11", Color.DarkOrange, "Power Drums", false, false, persistentData.getContentManager()));

            m_hud = persistentData.getContentManager().Load<Texture2D>("gfx\\unit");
            m_on = persistentData.getContentManager().Load<Texture2D>("gfx\\on");
            m_light = persistentData.getContentManager().Load<Texture2D>("gfx\\light");
            m_dial = persistentData.getContentManager().Load<Texture2D>("gfx\\speedo");
            m_needle = persistentData.getContentManager().Load<Texture2D>("gfx\\needle");

            m_mainHud = new Box(new Vector2(364, 100), new Vector2(1040, 660), new Vector2(32, 32), persistentData);
            m_instrumentPanel = new Box(new Vector2(120, 115), new Vector2(380, 655), new Vector2(16, 16), persistentData);
            m_bpmPanel = new Box(new Vector2(1020, 520), new Vector2(1180, 655), new Vector2(16, 16), persistentData);
            m_optPanel = new Box(new Vector2(1020, 120), new Vector2(1180, 300), new Vector2(16, 16), persistentData);

            m_trialBox = new Box(new Vector2(200, 200), new Vector2( 1080, 230), new Vector2(16, 16), persistentData );
        }

        /// <summary>
        /// Writes the working loop as 16 × 16 × 12 = 3072 Int32 cell states, in instrument, step,
        /// pitch order, then the tempo truncated to an Int32. The same values are copied into bank
        /// slot index, and that slot becomes the loaded index. loadToBank must read in exactly this
        /// order. The record is 3073 integers, or 12292 bytes.
        /// </summary>
        public void saveToFile( int index, System.IO.BinaryWriter writer )
        {
            for (int x = 0; x < 16; ++x)
            {
                for (int y = 0; y < 16; ++y)
                {
                    for (int z = 0; z < 12; ++z)
                    {
                        writer.Write((int)m_currentLoopData.get(x, y, z));
                        m_loops[index].set(x, y, z, m_currentLoopData.get(x, y, z));
                    }
                }
            }

            writer.Write((int)m_currentLoopData.getBPM());
            m_loops[index].setBPM((int)m_currentLoopData.getBPM());

            m_loadedIndex = index;
        }

        /// <summary>
        /// Replaces the slot with a freshly constructed Loop. The working loop and m_loadedIndex
        /// are not touched.
        /// </summary>
        public void clearBank( int index )
        {
            m_loops[index] = new Loop(m_persistentData);
        }

        /// <summary>
        /// Gives the editor a freshly constructed working loop and marks it as coming from no slot.
        /// </summary>
        public void startNew()
        {
            m_currentLoopData = new Loop(m_persistentData);

            m_loadedIndex = -1;
        }

        /// <summary>
        /// Builds a new working loop cell by cell from the slot, so later edits leave the slot
        /// alone, then records the slot as loaded.
        /// </summary>
        public void copyFrom(int index)
        {
            m_currentLoopData = new Loop(m_persistentData);
            for (int x = 0; x < 16; ++x)
            {
                for (int y = 0; y < 16; ++y)
                {
                    for (int z = 0; z < 12; ++z)
                    {
                        m_currentLoopData.set(x, y, z, m_loops[index].get(x, y, z));
                    }
                }
            }

            m_currentLoopData.setBPM(m_loops[index].getBPM());

            m_loadedIndex = index;
        }

        /// <summary>
        /// Reads one loop in saveToFile's format into bank slot index, casting each stored integer
        /// straight to a NoteState. The working loop is left as it was.
        /// </summary>
        public void loadToBank(int index, System.IO.BinaryReader reader)
        {
            for (int x = 0; x < 16; ++x)
            {
                for (int y = 0; y < 16; ++y)
                {
                    for (int z = 0; z < 12; ++z)
                    {
                        int state = reader.ReadInt32();

                        m_loops[index].set(x, y, z, (Loop.NoteState)state);
                    }
                }
            }           

            int bpm = reader.ReadInt32();

            m_loops[index].setBPM(bpm);
        }

        public Loop getLoop( int index )
        {
            return m_loops[index];
        }

        public int getLoadedIndex()
        {
            return m_loadedIndex;
        }

        public int getCurrentLoop()
        {
            return m_currentLoop;
        }

        public int getCurrentInstrument()
        {
            return m_currentInstrument;
        }

        /// <summary>
        /// Maps amt linearly onto a needle angle from -π/4 at min to +π/4 at max. Example: a tempo
        /// of 150 between 60 and 240 gives (150 - 60) / 180 = 0.5, then -1 + 2 × 0.5 = 0, so the
        /// needle sits at its unrotated angle.
        /// </summary>
        public void renderDial(Vector2 pos, Vector2 size, float min, float max, float amt)
        {
            float amtRad = -1.0f + 2.0f * ( (amt - min) / ( max - min ) );
            amtRad *= (0.25f * (float)Math.PI);

            // Opens and closes its own sprite batch, so callers must end any batch they have begun
            // first, as renderCurrentLoop does.
            m_persistentData.getSpriteBatch().Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            m_persistentData.getSpriteBatch().Draw(m_dial, new Microsoft.Xna.Framework.Rectangle((int)pos.X,
                                                                                    (int)pos.Y,
                                                                                    (int)size.X,
                                                                                    (int)size.Y),
                                                Color.White);

            // The needle pivots on (8, 52) within its own texture. That point is placed at the
            // dial's horizontal centre, 80% of the way down.
            m_persistentData.getSpriteBatch().Draw(m_needle,
                                                pos + new Vector2(size.X / 2,
                                                                    size.Y * 0.8f),
                                                null, 
                                                Color.White, 
                                                amtRad, 
                                                new Vector2(8, 52), 1.0f, SpriteEffects.None, 0);

            m_persistentData.getSpriteBatch().End();
        }

        /// <summary>
        /// A hold is allowed only when the cursor is past step 0, the cell just left of it for the
        /// current instrument is not eOff, and the instrument's allowHold returns true. Holds can
        /// chain because an eHold cell itself counts as not eOff for the next step.
        /// </summary>
        public bool canHold()
        {
            if (m_x >= 1 && m_currentLoopData.get(m_currentInstrument, m_x - 1, m_y) != Loop.NoteState.eOff)
            {
                if (m_instruments[m_currentInstrument].allowHold())
                {
                    return true;
                }
                
            }

            return false;
        }

        /// <summary>
        /// Stops all 12 pitch rows on every instrument.
        /// </summary>
        public void stopAll()
        {
            foreach (Instrument i in m_instruments)
            {
                for (int y = 0; y < 12; ++y)
                {
                    i.stopNote( y, m_persistentData.getAudioHandler() );
                }
            }
        }

        /// <summary>
        /// Drawing order: the scrolling background, the panels, the dial, then one batch for hints,
        /// the instrument list, beat lights, grid and cursor, and last the trial warning on top.
        /// </summary>
        public void renderCurrentLoop()
        {
            int xOff = 384;
            int yOff = 128;

            int w = 40;
            int h = 40;

            

            m_persistentData.getSpriteBatch().Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            
            // The background is drawn twice, 1280 pixels apart, so the scroll in update wraps
            // without a visible gap.
            m_persistentData.getSpriteBatch().Draw(m_instruments[m_currentInstrument].getTexture(), new Vector2(m_offset, 0), Color.White);
            m_persistentData.getSpriteBatch().Draw(m_instruments[m_currentInstrument].getTexture(), new Vector2(m_offset+1280, 0), Color.White);

            m_persistentData.getSpriteBatch().End();

            m_optPanel.draw(Color.DarkRed);

            
            m_bpmPanel.draw(Color.DarkRed);
            m_instrumentPanel.draw(m_instruments[m_currentInstrument].getColor());

            m_mainHud.draw(Color.DarkRed);

            renderDial(new Microsoft.Xna.Framework.Vector2(1100,535),
                        new Microsoft.Xna.Framework.Vector2(64, 64), 
                        (float)m_beatsPerMinuteLowest, 
                        (float)m_beatsPerMinuteHighest, 
                        (float)m_currentLoopData.getBPM());

            m_persistentData.getSpriteBatch().Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            m_persistentData.getSpriteBatch().Draw(m_persistentData.getRightStickTex(), new Microsoft.Xna.Framework.Rectangle(1100, 600, 64, 64), Color.White);
            m_persistentData.getSpriteBatch().Draw(m_persistentData.getDpadTex(), new Microsoft.Xna.Framework.Rectangle(125, 600, 64, 64), Color.White);
            m_persistentData.getSpriteBatch().Draw(m_persistentData.getAButtonTex(), new Microsoft.Xna.Framework.Rectangle(400, 610, 64, 64), Color.White);
            m_persistentData.getSpriteBatch().Draw(m_persistentData.getLeftStickTex(), new Microsoft.Xna.Framework.Rectangle(900, 610, 64, 64), Color.White);
            m_persistentData.getSpriteBatch().Draw(m_persistentData.getBButtonTex(), new Microsoft.Xna.Framework.Rectangle(1100, 110, 64, 64), Color.White);

            m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), "Note On/Off", new Vector2(480, 625), Color.White );

            // The X hint appears only where pressing X would actually place a hold.
            if (canHold())
            {
                m_persistentData.getSpriteBatch().Draw(m_persistentData.getXButtonTex(), new Microsoft.Xna.Framework.Rectangle(650, 610, 64, 64), Color.White);
                m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), "Hold", new Vector2(730, 625), Color.White);
            }

            m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont14(), "BPM " + Convert.ToString((int)m_currentLoopData.getBPM()), new Vector2(1100, 510), Color.White );

            if (!Guide.IsTrialMode)
            {
                m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), "FILE", new Vector2(1100 + 2, 170), Color.White);
                // Outside trial mode the warning opacity is zeroed here.
                m_trialMessage = 0.0;
            }
            else
            {
                m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), "UNLOCK", new Vector2(1100 - 20, 170), Color.White);

                m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont14(), "YOU MUST USE\nA SIGNED-IN\nPAD TO UNLOCK", new Vector2(1100 - 20, 200), Color.White);
            }


            // Each name is drawn first in black, offset 2 pixels, as a drop shadow. The selected
            // instrument is white and the rest gray, 25 pixels apart.
            int ii = 0;
            foreach (Instrument i in m_instruments)
            {
                if (ii == m_currentInstrument)
                {
                    m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), i.getName(), new Vector2(125 + 2, 125 + 2 + ii * 25), Color.Black);
                    m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), i.getName(), new Vector2(125, 125 + ii * 25), Color.White);
                }
                else
                {
                    m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), i.getName(), new Vector2(125 + 2, 125 + 2 + ii * 25), Color.Black);
                    m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), i.getName(), new Vector2(125, 125 + ii * 25), Color.Gray);
                }

                ++ii;
            }            

            {
                {

                    // The row of lights just above the grid, at yOff - h, marks the step now
                    // playing in green.
                    for (int x = 0; x < 16; ++x)
                    {
                        if( x == (int)m_beatPos )
                        {
                            m_persistentData.getSpriteBatch().Draw(m_light,
                                                        new Rectangle( xOff + x * w, yOff - h, w, h),
                                                        Color.Green  );
                        }
                        else
                        {
                            m_persistentData.getSpriteBatch().Draw(m_light,
                                                      new Rectangle(xOff + x * w, yOff - h, w, h),
                                                      Color.White );
                        }

                        for (int y = 0; y < 12; ++y )
                        {
                            // Only the current instrument's notes are shown. eOn cells are orange,
                            // eHold cells dark orange, and empty cells use their pitch row's
                            // shade.
                            bool hasNote = m_currentLoopData.get(m_currentInstrument, x, y) == Loop.NoteState.eOn;
                            bool hasHold = m_currentLoopData.get(m_currentInstrument, x, y) == Loop.NoteState.eHold;
                            if (hasNote)
                            { 
                                m_persistentData.getSpriteBatch().Draw( m_on,
                                                                        new Rectangle(xOff + x * w, yOff + h * y, w, h),
                                                                        Color.Orange);
                            }
                            else if (hasHold)
                            {
                                m_persistentData.getSpriteBatch().Draw(m_on,
                                                                        new Rectangle(xOff + x * w, yOff + h * y, w, h),
                                                                        Color.DarkOrange);                            
                            }
                            else if (m_blackNote[11 - y])
                            {
                                m_persistentData.getSpriteBatch().Draw( m_on, 
                                                                        new Rectangle(xOff + x * w, yOff + h * y, w, h), 
                                                                        Color.DarkGray);
                            }
                            else
                            {
                                m_persistentData.getSpriteBatch().Draw(m_on,
                                                                        new Rectangle(xOff + x * w, yOff + h * y, w, h),
                                                                        Color.LightGray);
                            }                                
                        }

                    }

                    // Drawn after the grid so the green cursor covers the cell beneath it.
                    m_persistentData.getSpriteBatch().Draw( m_on, 
                                                            new Rectangle(xOff + w * m_x, yOff + h * m_y, w, h), 
                                                            Color.Green);
                }

                m_persistentData.getSpriteBatch().End();

                // The warning box and text use m_trialMessage as alpha, so they stay invisible
                // until a note is refused.
                if (Guide.IsTrialMode)
                {
                    m_trialBox.draw(new Color(Color.Red, (float)m_trialMessage));

                    m_persistentData.getSpriteBatch().Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

                    m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), "TRIAL MODE SUPPORTS ONLY 3 INSTRUMENTS AT ONCE", new Vector2(200 + 2, 200 + 2), new Color( Color.Black, (float)m_trialMessage ));
                    m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), "TRIAL MODE SUPPORTS ONLY 3 INSTRUMENTS AT ONCE", new Vector2(200, 200), new Color(Color.White, (float)m_trialMessage));

                    m_persistentData.getSpriteBatch().End();
                }
            }
        }

        /// <summary>
        /// Meant to run once per frame with the elapsed seconds; scrolling, stick rates and
        /// playback timing all scale by dt.
        /// </summary>
        public void update(double dt)
        {
            // The step is truncated to an integer. At a dt of 0.005 it is 0.6, which truncates to
            // 0, so very short frames do not scroll at all.
            m_offset -= (int)(120.0 * dt);
            if (m_offset < -1280)
            {
                m_offset += 1280;
            }

            m_trialMessage -= dt;
            if (m_trialMessage < 0.0)
            {
                m_trialMessage = 0.0;
            }

            // Outside a 0.1 dead zone the stick adds travel on each axis. Y is subtracted, so
            // pushing up moves toward a lower row index. Example: an X of 0.5 with dt 0.05 adds
            // 0.5 a frame and moves the cursor right on the third frame.
            if (m_persistentData.getInputWrapper().getLeftAnalog().Length() > 0.1)
            {
                m_stickTravelX += m_persistentData.getInputWrapper().getLeftAnalog().X * (float)dt * 20;
                m_stickTravelY -= m_persistentData.getInputWrapper().getLeftAnalog().Y * (float)dt * 20;

                if (m_stickTravelX > 1.0f)
                {
                    m_stickTravelX = 0.0f;
                    m_x++;
                }

                if (m_stickTravelX < -1.0f)
                {
                    m_stickTravelX = 0.0f;
                    m_x--;
                }

                if (m_stickTravelY > 1.0f)
                {
                    m_stickTravelY = 0.0f;
                    m_y++;
                }

                if (m_stickTravelY < -1.0f)
                {
                    m_stickTravelY = 0.0f;
                    m_y--;
                }

                // Clamped after moving, so the cursor stays on the 16 by 12 grid.
                if (m_x < 0 )
                {
                    m_x = 0;
                }

                if (m_y < 0 )
                {
                    m_y = 0;
                }

                if (m_x > 15 )
                {
                    m_x = 15;
                }

                if (m_y > 11 )
                {
                    m_y = 11;
                }
            }
            else
            {
                // Releasing the stick discards any partial travel.
                m_stickTravelX = 0.0f;
                m_stickTravelY = 0.0f;
            }

            if (Math.Abs(m_persistentData.getInputWrapper().getRightAnalog().X) > 0.1)
            {
                // Full deflection changes the tempo by 80 BPM a second, clamped to the 60 to 240
                // range.
                m_currentLoopData.setBPM(m_currentLoopData.getBPM() + m_persistentData.getInputWrapper().getRightAnalog().X * (float)dt * 80);

                if (m_currentLoopData.getBPM() > m_beatsPerMinuteHighest)
                {
                    m_currentLoopData.setBPM(m_beatsPerMinuteHighest);
                }

                if (m_currentLoopData.getBPM() < m_beatsPerMinuteLowest)
                {
                    m_currentLoopData.setBPM(m_beatsPerMinuteLowest);
                }
            }
            else
            {
                // When the stick is released the tempo is truncated to a whole number. For
                // example, 121.7 becomes 121, which is what the BPM label and saving then use.
                m_currentLoopData.setBPM( (int)m_currentLoopData.getBPM() );
            }

            // Edge-triggered like the other buttons: X places one eHold at the cursor, but only
            // where canHold allows it.
            if (m_persistentData.getInputWrapper().wasPreviouslyPressed(InputWrapper.GameControl.buttonX) == false &&
                m_persistentData.getInputWrapper().isPressed( InputWrapper.GameControl.buttonX ) == true)
            {
                if (canHold())
                {
                    m_currentLoopData.set(m_currentInstrument, m_x, m_y, Loop.NoteState.eHold);
                }
            }


            if (m_persistentData.getInputWrapper().wasPreviouslyPressed(InputWrapper.GameControl.buttonPositive) == false &&
                m_persistentData.getInputWrapper().isPressed( InputWrapper.GameControl.buttonPositive ) == true)
            {      
                bool allowNext = true;
                // In trial mode, counts instruments other than the current one that have any
                // non-eOff cell, stopping at the first such cell per instrument. If three are
                // found, the press is refused and the warning is shown.
                if (Guide.IsTrialMode)
                {
                    int otherInstrumentsInUse = 0;
                    for (int i = 0; i < 16; ++i)
                    {
                        bool foundIns = false;

                        if (i != m_currentInstrument)
                        {
                            for (int x = 0; x < 16; ++x)
                            {
                                for (int y = 0; y < 12; ++y)
                                {

                                    if (m_currentLoopData.get(i, x, y) != Loop.NoteState.eOff)
                                    {
                                        ++otherInstrumentsInUse;
                                        foundIns = true;
                                        break;
                                    }
                                }

                                if (foundIns == true)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // otherInstrumentsInUse can't exceed 3 meaningfully here because reaching 3
                    // blocks a fourth instrument from ever gaining notes.
                    if (otherInstrumentsInUse == 3)
                    {
                        allowNext = false;
                        m_trialMessage = 1.0;
                    }
                }

                if (allowNext)
                {
                    // A cell holding eOn or eHold is cleared, along with the unbroken run of eHold
                    // cells to its right in the same row. An empty cell becomes eOn. Example: with
                    // eOn at step 3, eHold at 4 and 5 and eOn at 6, pressing A on step 3 clears
                    // steps 3 to 5 and stops at 6.
                    bool hasNote = (m_currentLoopData.get(m_currentInstrument, m_x, m_y) != Loop.NoteState.eOff);
                    if (hasNote)
                    {
                        m_currentLoopData.set(m_currentInstrument, m_x, m_y, Loop.NoteState.eOff);
                        for (int i = m_x + 1; i < 16; ++i)
                        {
                            if ( m_currentLoopData.get(m_currentInstrument, i, m_y) != Loop.NoteState.eHold )
                            {
                                break;
                            }

                            m_currentLoopData.set(m_currentInstrument, i, m_y, Loop.NoteState.eOff);
                        }
                    }
                    else
                    {
                        m_currentLoopData.set(m_currentInstrument, m_x, m_y, Loop.NoteState.eOn);
                    }
                }
            }

            // The d-pad moves the instrument selection by one and clamps at either end of the list
            // without wrapping.
            if (m_persistentData.getInputWrapper().wasPreviouslyPressed(InputWrapper.GameControl.directionDown) == false &&
                m_persistentData.getInputWrapper().isPressed( InputWrapper.GameControl.directionDown ) == true)
            {
                m_currentInstrument++;
                if (m_currentInstrument >= m_instruments.Count)
                {
                    m_currentInstrument = m_instruments.Count - 1;
                }
            }

                        if (m_persistentData.getInputWrapper().wasPreviouslyPressed(InputWrapper.GameControl.directionUp) == false &&
                            m_persistentData.getInputWrapper().isPressed( InputWrapper.GameControl.directionUp ) == true)
                        {
                            m_currentInstrument--;
                            if (m_currentInstrument < 0)
                            {
                                m_currentInstrument = 0;
                            }
                        }

            // 120 BPM gives 4 steps a second, so the 16-step loop lasts 4 seconds.
            double stepsPerSecond = m_currentLoopData.getBPM() / 30.0;
            // snapshot holds the step before advancing. Notes fire only when the integer step
            // changes.
            int snapshot = (int)m_beatPos;
            m_beatPos += dt * stepsPerSecond;

            // Subtracting keeps the fractional part across the wrap, so timing does not drift at
            // the loop boundary.
            while (m_beatPos >= 16)
            {
                m_beatPos -= 16;
            }

            // Only the step landed on is sounded. If one frame spans more than a step, the steps
            // in between are not triggered.
            if ( (int)m_beatPos != snapshot)
            {
                int p = (int)m_beatPos;

                // Here x is the pitch row and ins the instrument index, counted in m_instruments
                // order.
                for (int x = 0; x < 12; ++x)
                {
                    int ins = 0;
                    foreach (Instrument i in m_instruments)
                    {
                        // eOn restarts the note and eOff silences it. eHold matches neither
                        // branch, so a note started earlier keeps sounding through held steps.
                        if (m_currentLoopData.get(ins, p, x) == Loop.NoteState.eOn)
                        {
                            i.stopNote(x, m_persistentData.getAudioHandler());
                            i.playNote(x, m_persistentData.getAudioHandler());
                        }
                        else
                        {
                            if (m_currentLoopData.get(ins, p, x) == Loop.NoteState.eOff)
                            {
                                i.stopNote(x, m_persistentData.getAudioHandler());
                            }

                        }
                        ++ins;
                    }
                }
            }
        }
    }
}
