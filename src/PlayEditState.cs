/*
 * Runs the main play and edit screen. Each update advances the loop bank, and a fresh press of the
 * negative button either opens the marketplace in trial mode or asks for the save menu. enter
 * clears the shared fade, exit stops every loop and drops any pending transition, and
 * getTransition releases a request only once the fade has settled.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

namespace MrBeatLoop
{
    class PlayEditState : State
    {
        private LoopInstrumentBank m_loopBank;
        private PersistentData m_data;

        private string m_transition;

        public PlayEditState (LoopInstrumentBank loopBank, PersistentData data)
        {
            m_loopBank = loopBank;
            m_data = data;
        }

        // Called when the state is entered
        public override void enter ()
        {
            m_data.setFadeTarg (0.0);
        }

        // Called when the state is exited
        public override void exit ()
        {
            m_loopBank.stopAll ();
            m_transition = null;
        }

        public override void update (double deltaTime)
        {

            // run the loops
            m_loopBank.update(deltaTime);

            // save
            int index = -1;
            // Only the frame on which the button goes down counts, so holding it does not fire
            // again. index gets the controller that pressed it, with -1 when none is reported.
            if (m_data.getInputWrapper().wasPreviouslyPressed(InputWrapper.GameControl.buttonNegative) == false && m_data.getInputWrapper().isPressed(InputWrapper.GameControl.buttonNegative, out index))
            {
                // Any exception from the Guide calls is swallowed, so a failed press just does
                // nothing this frame.
                try
                {
                    if (Guide.IsTrialMode == true)
                    {
                        if (Guide.IsVisible == false && index != -1)
                        {
                            // In trial mode saving is replaced by a marketplace prompt for the
                            // pressing player, and it is skipped while the Guide is already
                            // showing.
                            Guide.ShowMarketplace((PlayerIndex)index);
                        }
                    }

                    else
                    {
                        m_transition = "save_menu";
                    }  
                }
                catch
                {
                }
            }
        }

        // Inform the manager on what transition to go to next
        public override string getTransition ()
        {
            // enter sets the fade target to 0, so a requested transition passes through once the
            // overlay has cleared.
            if (m_data.isFaded ())
            {
                return m_transition;
            }
            else
            {
                return null;
            }
        }

        public override string getName ()
        {
            return "game_state";
        }

        public override void draw ()
        {
            m_loopBank.renderCurrentLoop ();
        }
    }
}
