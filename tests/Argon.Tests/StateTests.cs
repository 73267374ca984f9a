/*
 * Tests the menu, credits and pause states by sending them single frames with one menu event set
 * and checking which state Run returns, plus a GameStateRunner whose state hands over to null. The
 * menu tests share the static GameMain.s_highscore and GameMain.QuitGame with the other tests, so
 * they set them before use.
 */
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Xunit;
using static Argon.Tests.Harness;

namespace Argon.Tests {
    public class StateTests {

        /// <summary>
        /// Each helper is a one-frame input with a single event flag set.
        /// </summary>
        static GameStateInput Down() { GameStateInput i = Input(); i.m_event_move_down = true; return i; }
        static GameStateInput Up() { GameStateInput i = Input(); i.m_event_move_up = true; return i; }
        static GameStateInput Select() { GameStateInput i = Input(); i.m_event_move_select = true; return i; }
        static GameStateInput Start() { GameStateInput i = Input(); i.m_event_move_start = true; return i; }

        /// <summary>
        /// One plain frame is run before any event reaches the menu.
        /// </summary>
        static GameStateMainMenu NewMenu() {
            GameStateMainMenu menu = new GameStateMainMenu();
            Run( menu, Input() );
            return menu;
        }

        [Fact]
        public void MainMenuFocusMovesDownAndUpWithWrap() {
            // Start game waits until the highscore is ready, so it is loaded first for the last
            // assert here.
            GameMain.s_highscore.Update();

            GameStateMainMenu menu = NewMenu();
            // The buttons go Start game, Credits, Quit: one Down reaches Credits, and three Downs
            // from Start go Credits, Quit, then wrap back to Start.
            Run( menu, Down() );
            Assert.IsType<GameStateCredits>( Run( menu, Select() ) );

            // Up from the first button wraps to Quit.
            menu = NewMenu();
            Run( menu, Up() );
            // QuitGame is static and read by other tests, so it is cleared before and after; Quit
            // sets the flag and hands over to no state.
            GameMain.QuitGame = false;
            Assert.Null( Run( menu, Select() ) );
            Assert.True( GameMain.QuitGame );
            GameMain.QuitGame = false;

            // Down from the last button wraps to Start game.
            menu = NewMenu();
            Run( menu, Down() );
            Run( menu, Down() );
            Run( menu, Down() );
            Assert.IsType<GameStateMainGame>( Run( menu, Select() ) );
        }

        [Fact]
        public void StartGameWaitsForTheHighscore() {
            Harness.TemporaryDataFolder();
            // A new Highscore without Update is not ready, so Select on Start game returns null
            // until the Update below.
            GameMain.s_highscore = new Highscore();

            GameStateMainMenu menu = NewMenu();
            Assert.Null( Run( menu, Select() ) );

            GameMain.s_highscore.Update();
            Assert.IsType<GameStateMainGame>( Run( menu, Select() ) );
        }

        [Fact]
        public void CreditsReturnToTheMenu() {
            // Select and Start both leave the credits at once.
            Assert.IsType<GameStateMainMenu>( Run( new GameStateCredits(), Select() ) );
            Assert.IsType<GameStateMainMenu>( Run( new GameStateCredits(), Start() ) );

            // Left alone, the text scrolls off the top after a while.
            GameStateCredits credits = new GameStateCredits();
            // Nothing after 5 seconds; the scroll ends within the next minute.
            Assert.Null( Run( credits, Input(), 5 * 60 ) );
            Assert.IsType<GameStateMainMenu>( Run( credits, Input(), 60 * 60 ) );
        }

        [Fact]
        public void PauseMenuResumesOrEndsTheGame() {
            GameServices services;
            GameStateMainGame game = NewGame( out services );

            // Start during play hands over to the pause menu; a plain frame is run before its
            // Select.
            GameState pause = Run( game, Start() );
            Assert.IsType<GameStatePauseMenu>( pause );
            Run( pause, Input() );
            // The first pause item resumes by returning the same game object, which the second
            // Start below reuses.
            Assert.Same( game, Run( pause, Select() ) );

            pause = Run( game, Start() );
            Run( pause, Input() );
            Run( pause, Down() );
            // The second item ends the game and goes to the main menu.
            Assert.IsType<GameStateMainMenu>( Run( pause, Select() ) );
        }

        class EndingState : GameState {
            /// <summary>
            /// Hands over to no state on every frame.
            /// </summary>
            public void Update( GameStateInput input, GameRenderOutput output ) { throw new GameStateChangeException( null ); }
            public void Deinit() { }
        }

        [Fact]
        public async Task RunnerStillAnswersAfterAStateHandsOverToNone() {
            GameStateRunner runner = new GameStateRunner();
            // The private m_state is set so the first Update meets the ending state.
            typeof( GameStateRunner ).GetField( "m_state", BindingFlags.NonPublic | BindingFlags.Instance ).SetValue( runner, new EndingState() );
            GameStateInput input = Input();
            Task frames = Task.Run( () => {
                runner.Update( ref input );
                runner.Update( ref input );
                runner.Update( ref input );
                runner.Quit();
            } );
            // WhenAny returns the frames task only if the three updates and Quit finish within
            // five seconds, so a runner that blocks fails the assert.
            Assert.Same( frames, await Task.WhenAny( frames, Task.Delay( 5000 ) ) );
        }
    }
}
