/*
 * Keeps a list of states and tracks one current state, which it updates and draws each frame.
 * After each update it asks the current state for a transition name, and a non-null name makes it
 * exit that state, look up the named one and enter it. States must be added before start is
 * called.
 */
using System;
using System.Collections.Generic;

namespace MrBeatLoop
{
    /// <summary>
    /// class used to maintain the current game state
    /// </summary>

    class StateManager
    {
        private State m_currentState;
        private List<State> m_states;

        public StateManager () : base ()
        {
            m_states = new List<State> ();
        }
      
        public void addState (State newState)
        {
            m_states.Add (newState);
        }

        public void start (string stateName)
        {
            // The loop does not break, so if two states share a name the last one added wins. With
            // no match, m_currentState stays as it was, and on the first start it is null, so
            // enter throws.
            foreach (State state in m_states)
            {
                if (state.getName ().CompareTo(stateName) == 0)
                {

                    m_currentState = state;

                }
            }

            m_currentState.enter ();
        }

        // Draw the current state
        public void draw ()
        {
            if (m_currentState != null)
            {
                m_currentState.draw ();
            }
        }

        // Update and check to see if we need to transition to new state
        public void update (double deltaTime)
        {
            if (m_currentState != null)
            {
                m_currentState.update (deltaTime);
                string transition = m_currentState.getTransition ();
                if (transition != null)
                {
                    // exit runs before the lookup. A name that matches no state leaves the current
                    // state in place, and it gets exit followed by enter again.
                    m_currentState.exit ();
                    foreach (State state in m_states)
                    {
                        if (state.getName ().CompareTo(transition) == 0)
                        {

                            m_currentState = state;
                            
                        }
                    }

                    // The newly entered state first updates on the next frame, so a transition is
                    // checked at most once per update.
                    m_currentState.enter ();
                }
            }
        }
    }
}
