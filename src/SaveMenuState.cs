/*
 * Shows a save menu over the playing loop, with top-level options in column 0 and 20 save slots in
 * column 1. The plain Save option appears only when the bank has a loaded slot. Entering the
 * state, or losing the storage device, starts the asynchronous storage device selector, which
 * showDeviceSelect completes; update ignores input while that is pending. Picking an option sets
 * m_transition, the menu's own m_fade then counts down, and getTransition gives the name to the
 * manager only when that fade and the shared one have both settled. saveToIndex writes the bank's
 * loop for a slot to a file in a storage container.
 */
using System;
using System.Collections.Generic;

using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace MrBeatLoop
{
    class SaveMenuState : State
    {
        private PersistentData m_persistentData;
        private LoopInstrumentBank m_bank;

        private string m_transition;

        private Box m_fileBox;

        private List<string> m_optionsNormal = new List<string>(new string[]{
            "Resume",
            "Save",
            "Save As",
            "New/Load",
        });

        private List<string> m_optionsSaveAs = new List<string>(new string[]{
            "Resume",
            "Save As",
            "New/Load",
        });

        /// <summary>
        /// Menu opacity from 0 to 1. It rises at one unit per second while no choice is pending and
        /// falls after one is made, and draw uses it as the alpha for every menu element.
        /// </summary>
        private double m_fade;
        /// <summary>
        /// Column 0 holds the top-level options and column 1 the slot list; m_row indexes within
        /// the current column.
        /// </summary>
        private int m_column;
        private int m_row;
        /// <summary>
        /// Adds up stick deflection over time, so the analog stick moves the cursor one row at a
        /// time.
        /// </summary>
        private double m_stickTravel;

        /// <summary>
        /// Decides whether the Save row exists, which shifts the row numbers of Save As and
        /// New/Load down by one when it is false.
        /// </summary>
        private bool m_normalSaveEnabled;

        /// <summary>
        /// When false, getTransition returns game_state at once and skips both fades, which drops
        /// the menu.
        /// </summary>
        private bool m_ok;

        private bool m_changingDevice;

        /// <summary>
        /// Seconds left for the "Saved OK" text. A save sets it to 1.0, update counts it down to 0,
        /// and draw scales the text's alpha by it.
        /// </summary>
        private double m_saved;

        public SaveMenuState(PersistentData persistentData, LoopInstrumentBank bank) :base()
        {
            m_persistentData = persistentData;
            m_bank = bank;

            m_fileBox = new Box(new Vector2(300.0f, 100.0f), new Vector2(980.0f, 620.0f), new Vector2(16.0f, 16.0f), persistentData);
        }

        // Called when the state is entered
        public override void enter ()
        {
            //we need to now set the device. it may have been reconnected.

            if (m_persistentData.getStorageDevice() == null || m_persistentData.getStorageDevice().IsConnected == false)
            {               
                // m_ok is set before the selector starts, so a failure reported later by the catch
                // or by the callback is what remains.
                m_ok = true;

                m_changingDevice = true;
                // We need to start the selector to set the storage device
                try
                {
                    // The selector runs asynchronously; showDeviceSelect runs when it finishes,
                    // and until it clears m_changingDevice, update returns early.
                    Guide.BeginShowStorageDeviceSelector(showDeviceSelect, null);
                }
                catch (Exception)
                {
                    m_ok = false;
                }  


            }
            else
            {
                m_ok = true;
                m_changingDevice = false;
            }
            m_transition = null;

            m_stickTravel = 0.0;
            m_fade = 0.0;

            m_column = 0;
            m_row = 0;
            // A loaded index of -1 means no slot is loaded, so only Save As is offered.
            m_normalSaveEnabled = !(m_bank.getLoadedIndex () == -1);


        }

        /// <summary>
        /// Stores the chosen device and clears m_changingDevice only when the result has completed;
        /// otherwise the menu stays frozen. If no device ends up stored, m_ok turns false and
        /// getTransition sends the player back to game_state.
        /// </summary>
        void showDeviceSelect(IAsyncResult result)
        {
            if (result != null && result.IsCompleted)
            {
                m_persistentData.setStorageDevice(Guide.EndShowStorageDeviceSelector(result));
                m_changingDevice = false;
            }

            if (m_persistentData.getStorageDevice() == null)
            {
                m_ok = false;
            }
        }

        // Called when the state is exited
        public override void exit ()
        {
        }

        public override void update(double deltaTime)
        {
            // Counts the "Saved OK" timer down and clamps it at 0 so the alpha in draw never goes
            // negative.
            if (m_saved > 0.0) m_saved -= deltaTime;
            if (m_saved < 0.0)
            {
                m_saved = 0.0;
            }

            // While the selector is pending, neither navigation nor the menu fade advances.
            if (m_changingDevice)
            {
                return;
            }

            // They have unplugged the device at some point, reconnect 
            if (m_persistentData.getStorageDevice() == null || m_persistentData.getStorageDevice().IsConnected == false)
            {
                m_changingDevice = true;
                try
                {
                    Guide.BeginShowStorageDeviceSelector(showDeviceSelect, null);
                }
                catch (Exception)
                {
                    // As in enter, a selector that cannot be shown drops the menu back to the game.
                    m_ok = false;
                }

            }

            // With no choice pending the menu fades in and reads input; once one is set, the else
            // branch only fades it out.
            if (m_transition == null)
            {
                m_fade += deltaTime;
                if (m_fade > 1.0f)
                {
                    m_fade = 1.0;
                }

                // Pushing up gives a positive Y, which makes m_stickTravel negative and so decreases
                // m_row.
                m_stickTravel -= m_persistentData.getInputWrapper().getLeftAnalog().Y * (float)deltaTime * 20.0f;

                // Below 0.2 deflection the travel resets, which acts as a dead zone. Held fully
                // down (Y = -1), the travel grows by 20 per second and passes 1.0 after about 0.05
                // s, so the cursor steps about 20 rows per second.
                if (Math.Abs(m_persistentData.getInputWrapper().getLeftAnalog().Y) < 0.2)
                {
                    m_stickTravel = 0.0;
                }

                // Buttons first
                if (m_persistentData.getInputWrapper().wasPreviouslyPressed(InputWrapper.GameControl.directionDown) == false && m_persistentData.getInputWrapper().isPressed(InputWrapper.GameControl.directionDown))
                {
                    // The d-pad moves one row per press and zeroes the stick travel so the two
                    // inputs don't add up.
                    m_row++;
                    m_stickTravel = 0.0;
                }
                if (m_persistentData.getInputWrapper().wasPreviouslyPressed(InputWrapper.GameControl.directionUp) == false && m_persistentData.getInputWrapper().isPressed(InputWrapper.GameControl.directionUp))
                {
                    m_row--;
                    m_stickTravel = 0.0;
                }


                // Analogue after
                if (m_stickTravel>1.0)
                {
                    m_row++;
                    m_stickTravel = 0;
                }

                if (m_stickTravel < -1.0)
                {
                    m_row--;
                    m_stickTravel = 0;
                }


                // Limit in bounds
                if (m_row < 0)
                {
                    m_row = 0;
                }

                // The upper bound depends on the column: rows 0–3 with Save enabled, rows 0–2
                // without it, and rows 0–19 for the slot list.
                if (m_column == 0)
                {
                    if (m_normalSaveEnabled)
                    {
                        if (m_row >= 4)
                        {
                            m_row = 3;
                        }
                    }
                    else
                    {
                        if (m_row >= 3)
                        {
                            m_row = 2;
                        }
                    }
                }
                else
                {
                    if (m_row >= 20)
                    {
                        m_row = 19;
                    }
                }


                // Now we handle the selecting

                if (m_persistentData.getInputWrapper().wasPreviouslyPressed(InputWrapper.GameControl.buttonPositive) == false && m_persistentData.getInputWrapper().isPressed(InputWrapper.GameControl.buttonPositive))
                {
                    // Top level menu
                    if (m_column == 0)
                    {
                        // Resume is row 0 in both layouts. It leaves the shared fade target alone,
                        // so getTransition waits only for this menu's fade-out.
                        if (m_row == 0)
                        {
                            m_transition = "game_state";
                        }

                        if (m_normalSaveEnabled)
                        {
                            if (m_row == 3)
                            {
                                // New/Load also sets the shared fade target to 1, so the switch
                                // waits for the screen to turn white as well as for the menu to
                                // fade out.
                                m_transition = "load_new";
                                m_persistentData.setFadeTarg(1.0);
                                return;
                            }
                            else if (m_row == 2)
                            {
                                // Save As opens the slot column with the cursor on the loaded
                                // slot, or on slot 0 when none is loaded.
                                m_column = 1;
                                m_row = 0;

                                if (m_bank.getLoadedIndex() != -1)
                                {
                                    m_row = m_bank.getLoadedIndex();
                                }
                            }
                            else if (m_row == 1)
                            {

                                // save
                                bool ok = saveToIndex(m_bank.getLoadedIndex ());
                                // A successful save returns the cursor to Resume; on failure the
                                // cursor stays on Save.
                                if (ok == true)
                                {
                                    m_column = 0;
                                    m_row = 0;
                                }
                            }
                        }
                        else
                        {
                            // Save as disabled - we need to shuffle along one
                            if (m_row == 2)
                            {
                                // Without Save, row 2 is New/Load and row 1 is Save As; it behaves
                                // the same as the Save-enabled branch, only one row lower.
                                m_transition = "load_new";
                                m_persistentData.setFadeTarg(1.0);
                                return;
                            }
                            else if (m_row == 1)
                            {
                                m_column = 1;
                                m_row = 0;

                                if (m_bank.getLoadedIndex() != -1)
                                {
                                    m_row = m_bank.getLoadedIndex();
                                }
                            }
                        }

                    }
                    else if (m_column == 1)
                    {
                        // In the slot column the row number is the slot index, so row 5 writes
                        // loop5.txt. Success returns the cursor to the top-level Resume.
                        bool ok = saveToIndex(m_row);
                        if (ok == true)
                        {
                            m_column = 0;
                            m_row = 0;
                        }
                    }
                }


            }
            else
            {
                // After a choice the menu fades out at one unit per second, and no input is read.
                m_fade -= deltaTime;
                if (m_fade < 0.0)
                {
                    m_fade = 0.0;
                }
            }
        }

        // Inform the manager on what transition to go to next
        public override string getTransition ()
        {
            // A failed storage device overrides everything and returns to the game without waiting
            // for any fade.
            if (m_ok == false)
            {
                return "game_state";
            }

            // Both the shared fade and this menu's own fade must have settled before a pending
            // transition is released.
            if (m_persistentData.isFaded () && m_fade == 0.0)
            {
                return m_transition;
            }
            return null;
        }

        public override string getName ()
        {
            return "save_menu";
        }

        // Saves the working loop into slot index
        public bool saveToIndex (int index)
        {
            // Opens the "Mr BeatLoop" container on the stored device and creates loop<index>.txt
            // in its path, replacing any existing file; the bank then writes the slot through a
            // BinaryWriter. Any exception, including one from a null device, makes it return false
            // with no message. Success sets m_saved to 1.0, which shows "Saved OK" for one second.
            bool didSave = false;
            try
            {
                using (StorageContainer container = m_persistentData.getStorageDevice().OpenContainer("Mr BeatLoop"))
                {
                    // Get the path of the save game
                    string filename = Path.Combine(container.Path, "loop" + index + ".txt");

                    // Open the file, giving the name as well as the mode.
                    using (FileStream stream = File.Create(filename))
                    {
                        // Create a binary writer for the loop data
                        BinaryWriter serializer = new BinaryWriter(stream);


                        // Write out the data
                        m_bank.saveToFile(index, serializer);
                    }

                    m_saved = 1.0;
                    didSave = true;
                }
            }
            catch 
            {
            }

            return didSave;


        }
        

        public override void draw ()
        {
            // Black at the menu's alpha, drawn 2 pixels right of each string, or also 2 pixels
            // down for the options and slot labels, as a drop shadow.
            Color col = new Color (Color.Black,(float)m_fade);



            // The loop is drawn first so the box and text sit on top of it.
            m_bank.renderCurrentLoop ();

            m_fileBox.draw (new Color (Color.DarkBlue, (float)m_fade));

            

            m_persistentData.getSpriteBatch ().Begin (SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            List<string> opts = m_optionsNormal;
            if (m_normalSaveEnabled == false)
            {
                opts = m_optionsSaveAs;
            }

            // ppY grows before each string is drawn, so the first option sits at y 146 and each
            // next one 26 pixels lower: 172, 198, 224.
            int ppY = 120;
            int count = 0;
            foreach (string s in opts)
            {

                Color colTile = new Color ( Color.Gray, (float)m_fade);
                

                if (m_column == 0 && m_row == count)
                {
                    colTile = new Color (Color.White, (float)m_fade);
                }

           
                ppY += 26;
                count++;
                m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), s, new Vector2 (322, ppY +2), col);
                 m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), s, new Vector2 (320, ppY), colTile);
            }


            // The slot list starts at y 90 and grows after drawing, so slot 0 is at 90 and slot 19
            // at 584.
            ppY = 90;
            for (int ii = 0; ii < 20; ii ++)
            {

                Color colTile = new Color ( Color.Gray,(float)m_fade);
                

                if (m_column == 1 && m_row == ii)
                {
                    colTile = new Color (Color.White,(float)m_fade);
                }

                bool isEmpty = m_bank.getLoop (ii).isEmpty();
                // The loaded slot is labelled as current even when its loop is empty; that check
                // wins over isEmpty.
                if (ii == m_bank.getLoadedIndex())
                {
                    m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), "[Current Loop " + ii + "]", new Vector2 (622, ppY +2), col);
                    m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), "[Current Loop " + ii + "]", new Vector2 (620, ppY), colTile);
                }
                else if (isEmpty == true)
                {
                    m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), "Empty slot", new Vector2 (622, ppY +2), col);
                    m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), "Empty slot", new Vector2 (620, ppY), colTile);
                }
                else
                {
                    m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), "Saved Loop " + ii, new Vector2 (622, ppY +2), col);
                    m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), "Saved Loop " + ii, new Vector2 (620, ppY), colTile);
                }

                ppY += 26;
            }

            // The alpha is the product of the menu fade and the timer; with the menu fully shown
            // and m_saved at 0.5, the text is at half opacity.
            Color saveCol = new Color (Color.Black, (float)(m_fade * m_saved));
            Color textCol = new Color (Color.White, (float)(m_fade * m_saved));
            m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), "Saved OK", new Vector2 (322, 550), saveCol);
            m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), "Saved OK", new Vector2 (320, 550), textCol);

                    
            m_persistentData.getSpriteBatch ().End ();
        }
    }
}
