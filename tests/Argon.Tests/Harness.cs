using System;
using System.Reflection;
using Microsoft.Xna.Framework;

// The game keeps its audio, highscore, worker and quit flag in statics.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Argon.Tests {
    static class Harness {

        public const float Frame = 1f / 60f;

        public static GameStateInput Input() {
            GameStateInput input = new GameStateInput();
            input.delta_t = Frame;
            return input;
        }

        /// <summary>
        /// Runs a state for some frames as GameStateRunner does; returns the state it hands over
        /// to, or null.
        /// </summary>
        public static GameState Run( GameState state, GameStateInput input, int frames = 1, GameRenderOutput output = null ) {
            output = output ?? new GameRenderOutput();
            for (int i = 0; i < frames; i++) {
                output.Clear();
                try {
                    state.Update( input, output );
                }
                catch (GameStateChangeException change) {
                    return change.NewState;
                }
            }
            return null;
        }

        /// <summary>
        /// A new game whose random numbers, and so its spawns, are the same each run.
        /// </summary>
        public static GameStateMainGame NewGame( out GameServices services ) {
            MathUtil.random = new Random( 1 );
            GameStateMainGame game = new GameStateMainGame();
            services = (GameServices)typeof( GameStateMainGame ).GetField( "m_services", BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( game );
            return game;
        }

        /// <summary>
        /// Points the user's data folder, and so the highscore file, at a new temporary folder.
        /// </summary>
        public static void TemporaryDataFolder() {
            string dir = System.IO.Path.Combine( System.IO.Path.GetTempPath(), "argon-tests-" + Guid.NewGuid() );
            Environment.SetEnvironmentVariable( "XDG_DATA_HOME", dir );
        }
    }
}
