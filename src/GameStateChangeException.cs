/*
 * Carries the next GameState in an exception so a state's Update can switch states by throwing.
 */
using System;

namespace Argon {

    public class GameStateChangeException : Exception {

        private GameState m_new_state;

        public GameStateChangeException( GameState new_state ) {
            m_new_state = new_state;
        }

        public GameState NewState {
            get {
                return m_new_state;
            }
        }

    }
}
