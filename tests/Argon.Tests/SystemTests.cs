/*
 * Tests lower-level parts: BackgroundWorker waiting, the collision count gathered by the game's
 * worker, GameRenderOutput offsets and circles, GameAudio cues and music switching, and Highscore
 * with no file. Audio and highscore go through the same statics and data folder the game uses.
 */
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Xunit;
using static Argon.Tests.Harness;

namespace Argon.Tests {
    public class SystemTests {

        [Fact]
        public void WorkerJobHasRunWhenWaitReturns() {
            BackgroundWorker worker = new BackgroundWorker();
            // A wait with no job started must return, or the test hangs here.
            worker.WaitUntilDone();

            bool ran = false;
            // The 100 ms sleep keeps the job from finishing before WaitUntilDone is reached.
            worker.StartJob( new BackgroundWork( delegate { Thread.Sleep( 100 ); ran = true; } ) );
            worker.WaitUntilDone();
            Assert.True( ran );
        }

        [Fact]
        public void GameReadsTheCollisionsItsWorkerCollected() {
            GameServices services;
            GameStateMainGame game = NewGame( out services );
            GameRenderOutput output = new GameRenderOutput();
            // Two frames are run, and the count is read from the last frame's output.
            Run( game, Input(), 2, output );
            // 12 walls of 12 links, and the ship.
            Assert.Equal( 145, output.stat_collisions.CollisionObjects );
        }

        [Fact]
        public void RenderOutputOffsetsAndDrawsClosedCircles() {
            GameRenderOutput output = new GameRenderOutput();
            output.screen_offset = new Vector2( 10, 20 );
            // The offset is added to both ends: (1,2) becomes (11,22) and (3,4) becomes (13,24).
            output.Line( new Vector2( 1, 2 ), new Vector2( 3, 4 ), 2f, Vector4.One );
            Assert.Equal( new Vector2( 11, 22 ), output.render_lines[0].from );
            Assert.Equal( new Vector2( 13, 24 ), output.render_lines[0].to );
            Assert.False( output.render_lines[0].additive );

            output.Clear();
            Assert.Empty( output.render_lines );
            // Centre (100,100), radius 10, four segments from angle PiOver2: the first point is
            // (100,110) and the next, at angle Pi, is (90,100).
            output.LineCircle( new Vector2( 100, 100 ), 10f, 2f, 4, MathHelper.PiOver2, Vector4.One, true );
            Assert.Equal( 4, output.render_lines.Count );
            Assert.True( Vector2.Distance( new Vector2( 100, 110 ), output.render_lines[0].from ) < 0.001f );
            Assert.True( Vector2.Distance( new Vector2( 90, 100 ), output.render_lines[0].to ) < 0.001f );
            // Each segment ends where the next begins, and the last ends at the first, so the
            // circle is closed.
            for (int i = 0; i < 4; i++) {
                Assert.Equal( output.render_lines[i].to, output.render_lines[(i + 1) % 4].from );
                Assert.True( output.render_lines[i].additive );
            }
        }

        [Fact]
        public void CuesPlayAndMusicSwitches() {
            GameAudio audio = new GameAudio();
            Assert.True( audio.Play( "Enemy_Hit" ) );

            audio.PlayMenuMusic();
            Assert.Equal( SoundState.Playing, audio.m_menu_music.State );
            // The second call must leave the game music playing and the menu music stopped.
            audio.PlayGameMusic();
            audio.PlayGameMusic();
            Assert.Equal( SoundState.Stopped, audio.m_menu_music.State );
            Assert.Equal( SoundState.Playing, audio.m_game_music.State );
        }

        [Fact]
        public void MissingHighscoreFileIsZeroAndReady() {
            Harness.TemporaryDataFolder();
            // The new temporary folder has no highscore file; Update makes the highscore ready
            // with a score of zero.
            Highscore highscore = new Highscore();
            Assert.False( highscore.IsReady );
            highscore.Update();
            Assert.True( highscore.IsReady );
            Assert.Equal( 0, highscore.Score );
        }
    }
}
