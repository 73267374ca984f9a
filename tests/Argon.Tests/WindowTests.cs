using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Argon.Tests {
    /// <summary>
    /// The game in a window; needs a display (Xvfb on a machine without one).
    /// </summary>
    public class WindowTests {

        /// <summary>
        /// Grabs the back buffer after a given frame and quits the way the menu's Quit does.
        /// </summary>
        internal class GrabbingGame : GameMain {
            public Color[] pixels = new Color[800 * 600];
            public int grab_frame;
            public bool draw_test_line;
            int m_frames;

            public GrabbingGame( params string[] args ) : base( args ) {
            }

            protected override void Draw( GameTime gameTime ) {
                if (draw_test_line) {
                    GraphicsDevice.Clear( Color.Black );
                    LineRenderer renderer = new LineRenderer( GraphicsDevice, Content.Load<Effect>( "LineEffect" ), 800, 600 );
                    renderer.Render( new List<Line> { new Line( new Vector2( 100, 100 ), new Vector2( 300, 100 ), 20f, new Vector4( 1, 0, 0, 1 ), false ) } );
                }
                else {
                    base.Draw( gameTime );
                }
                if (++m_frames == grab_frame) {
                    GraphicsDevice.GetBackBufferData( pixels );
                    QuitGame = true;
                }
            }
        }

        static GrabbingGame RunGame( GrabbingGame game ) {
            // Not disposed: that would shut down the sound that GameMain.s_audio keeps.
            game.Run();
            // Exiting quits the shared worker; the tests after this one need another.
            GameMain.s_bg_worker = new BackgroundWorker();
            return game;
        }

        [Fact]
        public void GameStartsLoadsItsContentAndDrawsTheMenu() {
            GrabbingGame game = RunGame( new GrabbingGame( "-w", "-debug" ) { grab_frame = 20 } );
            Assert.Contains( game.pixels, p => p.R > 60 || p.G > 60 || p.B > 60 );
        }

        [Fact]
        public void LineRendererDrawsALineWhereItIs() {
            GrabbingGame game = RunGame( new GrabbingGame( "-w" ) { grab_frame = 5, draw_test_line = true } );
            Color on_line = game.pixels[100 * 800 + 200];
            // Half the colour, blended at half its alpha over black.
            Assert.InRange( on_line.R, 60, 68 );
            Assert.Equal( 0, on_line.G );
            Assert.Equal( 0, on_line.B );
            Assert.Equal( game.pixels[100 * 800 + 200], game.pixels[100 * 800 + 307] );
            Assert.Equal( Color.Black, game.pixels[115 * 800 + 200] );
            Assert.Equal( Color.Black, game.pixels[100 * 800 + 313] );
        }
    }
}
