/*
 * Runs the menu where the player either creates a new loop or picks a filled bank slot to edit.
 * Each update moves a selection index with edge-triggered d-pad presses or accumulated left-stick
 * travel, clamps it to the number of filled slots, and on the confirm button has the bank start
 * fresh or copy the chosen slot into its working loop. Confirming raises the shared fade target
 * and marks the state complete. getTransition then waits for the fade before naming the game
 * state. draw walks the filled slots in the same order update counts them, so both agree on what
 * each index means.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MrBeatLoop
{
    class LoadNewState : State
    {
        /// <summary>
        /// Selected menu row. -1 is CREATE NEW LOOP, and 0 upward counts only the filled bank slots
        /// in slot order, so index 1 means the second filled slot whatever its slot number.
        /// </summary>
        int m_index = -1;

        PersistentData m_persistentData;
        LoopInstrumentBank m_bank;

        /// <summary>
        /// Stick travel accumulated toward the next row step. One unit of travel moves the
        /// selection by one row.
        /// </summary>
        double m_stickTravel = 0.0f;

        /// <summary>
        /// Set once a choice is confirmed. After that, update ignores input and only holds the fade
        /// target at 1.0 until getTransition fires.
        /// </summary>
        bool m_complete = false;

        public LoadNewState( PersistentData persistentData, LoopInstrumentBank bank )
        {
            m_persistentData = persistentData;
            m_bank = bank;
        }

        /// <summary>
        /// Resets the menu on every entry, so the player starts on CREATE NEW LOOP with no leftover
        /// stick travel and a fade target of 0.0.
        /// </summary>
        public override void enter()
        {
            m_persistentData.setFadeTarg(0.0);
            m_index = -1;
            m_stickTravel = 0.0;
            m_complete = false;
        }

        public override void exit()
        {
        }

        public override void update( double deltaTime )
        {
            if (m_complete == false)
            {
                // Pushing the stick with positive Y makes travel negative, which lowers the index
                // just like the up d-pad. Example: a Y of -0.5 with deltaTime 0.05 adds 0.5 a
                // frame, so the third frame reaches 1.5 and moves the selection down one row.
                m_stickTravel -= m_persistentData.getInputWrapper().getLeftAnalog().Y * (float)deltaTime * 20;
                // Inside the 0.2 dead zone the travel is discarded, so a stick resting slightly
                // off centre never drifts the selection.
                if (Math.Abs(m_persistentData.getInputWrapper().getLeftAnalog().Y) < 0.2)
                {
                    m_stickTravel = 0;
                }

                // Edge-triggered: fires only on the frame the button goes from released to
                // pressed, so holding it moves just one row.
                if (m_persistentData.getInputWrapper().wasPreviouslyPressed(InputWrapper.GameControl.directionDown) == false &&
                    m_persistentData.getInputWrapper().isPressed(InputWrapper.GameControl.directionDown) == true)
                {
                    ++m_index;
                    // Clearing stick travel here stops a d-pad step and partial stick travel from
                    // combining into a double move.
                    m_stickTravel = 0.0;
                }

                if (m_persistentData.getInputWrapper().wasPreviouslyPressed(InputWrapper.GameControl.directionUp) == false &&
                    m_persistentData.getInputWrapper().isPressed(InputWrapper.GameControl.directionUp) == true)
                {
                    --m_index;
                    m_stickTravel = 0.0;
                }

                // playeridx stays -1 unless isPressed reports which pad pressed the button. The
                // marketplace is opened only for a known pad.
                int playeridx = -1;
                if (m_persistentData.getInputWrapper().wasPreviouslyPressed(InputWrapper.GameControl.buttonNegative) == false &&
                    m_persistentData.getInputWrapper().isPressed(InputWrapper.GameControl.buttonNegative,
                                                                out playeridx) == true)
                {
                    // Any exception from the Guide call is caught and dropped, so the menu keeps
                    // running.
                    try
                    {
                        if (Guide.IsTrialMode && Guide.IsVisible == false && playeridx != -1)
                        {
                            Guide.ShowMarketplace((PlayerIndex)playeridx);
                        }
                    }
                    catch
                    {
                    }
                }

                if (m_stickTravel > 1.0)
                {
                    ++m_index;
                    m_stickTravel = 0.0;
                }

                if (m_stickTravel < -1.0)
                {
                    --m_index;
                    m_stickTravel = 0.0;
                }

                {
                    // Counts filled slots across all 20 bank entries. The count is rebuilt every
                    // frame and bounds the index, so a slot that has been emptied cannot stay
                    // selected.
                    int numSaved = 0;
                    for (int i = 0; i < 20; ++i)
                    {
                        if (m_bank.getLoop(i).isEmpty() == false)
                        {
                            ++numSaved;
                        }
                    }

                    // The top is clamped first, which matters when nothing is saved: numSaved of 0
                    // sets the index to -1, which then passes the lower check.
                    if (m_index >= numSaved)
                    {
                        m_index = numSaved - 1;
                    }

                    if (m_index < -1)
                    {
                        m_index = -1;
                    }
                }

                // Trial mode pins the selection to CREATE NEW LOOP, so no saved slot can be
                // loaded.
                if (Guide.IsTrialMode)
                {
                    m_index = -1;
                }

                if (m_persistentData.getInputWrapper().wasPreviouslyPressed(InputWrapper.GameControl.buttonX) == false &&
                    m_persistentData.getInputWrapper().isPressed(InputWrapper.GameControl.buttonX) == true)
                {
                    m_persistentData.quit();
                }

                if (m_persistentData.getInputWrapper().wasPreviouslyPressed(InputWrapper.GameControl.buttonPositive) == false &&
                    m_persistentData.getInputWrapper().isPressed(InputWrapper.GameControl.buttonPositive) == true)
                {
                    if (m_index == -1)
                    {
                        m_bank.startNew();
                        m_persistentData.setFadeTarg(1.0);
                    }
                    else
                    {
                        // Maps the list index back to a bank slot by walking the slots and taking
                        // the filled one reached when filledSeen equals the index. Example: with
                        // slots 2, 5 and 9 filled and index 1, slot 2 raises filledSeen to 1, then
                        // slot 5 matches, so bankIndex is 5.
                        int bankIndex = 0;
                        int filledSeen = 0;
                        for (int i = 0; i < 20; ++i)
                        {
                            if ( filledSeen == m_index && m_bank.getLoop(i).isEmpty() == false)
                            {
                                bankIndex = i;
                            }

                            if (m_bank.getLoop(i).isEmpty() == false)
                            {
                                ++filledSeen;
                            }
                        }
                       m_bank.copyFrom(bankIndex);
                    }

                    m_persistentData.setFadeTarg(1.0);
                    m_complete = true;     

                }                                        
                }
                else
                {
                    // Once complete, the fade target is reasserted every frame and no input is
                    // read.
                    m_persistentData.setFadeTarg(1.0);
                }
            }

        

        /// <summary>
        /// Returns null to stay in this state. Switching to game_state needs both a confirmed
        /// choice and a finished fade, so the screen never cuts away mid-fade.
        /// </summary>
        public override string getTransition()
        {
            if (m_complete == true && m_persistentData.isFaded() == true)
            {
                return "game_state";
            }
            return null;
        }

        public override string getName()
        {
            return "load_new";
        }

        public override void draw()
        {
            m_persistentData.getDevice().Clear(Color.Black);

            m_persistentData.getSpriteBatch().Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            // In trial mode the slot list is replaced by explanatory text, which is hidden while
            // the Guide overlay is up. CREATE NEW LOOP is still drawn further down.
            if (Guide.IsTrialMode)
            {
                if (Guide.IsVisible == false)
                {
                    m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), "TRIAL MODE", new Vector2(300, 300), Color.White);
                    m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), "In trial mode you are limited to 3 instruments at once", new Vector2(300, 300 + 30), Color.White);
                    m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), "and loading/saving is disabled.", new Vector2(300, 300 + 56 ), Color.White);
                    m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), "PRESS B FROM A SIGNED IN PAD TO UNLOCK THE FULL VERSION", new Vector2(300, 300 + 82), Color.White);
                }
            }
            else
            {
                //show loadable loops
                int numSaved = 0;
                // Uses the same filled-slot order as update, so the highlighted row is the slot
                // that confirming would load. The label shows the real slot number, not the list
                // position. Example: with slots 2 and 5 filled, the rows read Load Saved 2 and
                // Load Saved 5, 26 pixels apart below the header.
                for (int i = 0; i < 20; ++i)
                {
                    if (m_bank.getLoop(i).isEmpty() == false)
                    {
                        Color c = Color.Gray;
                        if (numSaved == m_index)
                        {
                            c = Color.White;
                        }
                        m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), "Load Saved " + Convert.ToString(i), new Vector2(700, 90 + 26 + numSaved * 26), c);

                        ++numSaved;
                    }
                }
            }

            Color c2 = Color.Gray;
            if (-1 == m_index)
            {
                c2 = Color.White;
            }

            m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), "CREATE NEW LOOP", new Vector2(700, 90), c2);

            m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), "MR BEATLOOP", new Vector2(300, 270), Color.White);
            m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), "garvolio 2009. pelvenor. zalranor", new Vector2(200, 600), Color.White);
            m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), "press X to quit to dashboard", new Vector2(200, 570), Color.White);
            
            // Control hints for the stick, d-pad and A button sit to the left of the list.
            m_persistentData.getSpriteBatch().Draw( m_persistentData.getLeftStickTex(), new Rectangle(630, 80, 64, 64), Color.White );
            m_persistentData.getSpriteBatch().Draw( m_persistentData.getDpadTex(), new Rectangle(630, 144, 64, 64), Color.White );
            m_persistentData.getSpriteBatch().Draw( m_persistentData.getAButtonTex(), new Rectangle(630, 208, 64, 64), Color.White );     

            m_persistentData.getSpriteBatch().End();
        }
    }
}
