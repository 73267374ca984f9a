using System;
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
        /// Draws the menu for some frames and grabs it, then draws a test line alone, grabs that
        /// and quits the way the menu's Quit does.
        /// </summary>
        internal class GrabbingGame : GameMain {
            public const int MenuFrames = 20;
            public Color[] menu_pixels = new Color[800 * 600];
            public Color[] line_pixels = new Color[800 * 600];
            int m_frames;

            public GrabbingGame( params string[] args ) : base( args ) {
            }

            protected override void Draw( GameTime gameTime ) {
                if (++m_frames <= MenuFrames) {
                    base.Draw( gameTime );
                    if (m_frames == MenuFrames) {
                        GraphicsDevice.GetBackBufferData( menu_pixels );
                    }
                    return;
                }
                GraphicsDevice.Clear( Color.Black );
                LineRenderer renderer = new LineRenderer( GraphicsDevice, Content.Load<Effect>( "LineEffect" ), 800, 600 );
                renderer.Render( new List<Line> { new Line( new Vector2( 100, 100 ), new Vector2( 300, 100 ), 20f, new Vector4( 1, 0, 0, 1 ), false ) } );
                GraphicsDevice.GetBackBufferData( line_pixels );
                QuitGame = true;
            }
        }

        /// <summary>
        /// One game serves both tests: a second game in the same process now and then crashed the
        /// test host inside a GL draw call.
        /// </summary>
        static readonly Lazy<GrabbingGame> s_game = new Lazy<GrabbingGame>( () => {
            GrabbingGame game = new GrabbingGame( "-w", "-debug" );
            // Not disposed: that would shut down the sound that GameMain.s_audio keeps.
            game.Run();
            // Exiting quits the shared worker; the tests after this one need another.
            GameMain.s_bg_worker = new BackgroundWorker();
            return game;
        } );

        [Fact]
        public void GameStartsLoadsItsContentAndDrawsTheMenu() {
            Assert.Contains( s_game.Value.menu_pixels, p => p.R > 60 || p.G > 60 || p.B > 60 );
        }

        [Fact]
        public void LineRendererDrawsALineWhereItIs() {
            Color[] pixels = s_game.Value.line_pixels;
            Color on_line = pixels[100 * 800 + 200];
            // Half the colour, blended at half its alpha over black.
            Assert.InRange( on_line.R, 60, 68 );
            Assert.Equal( 0, on_line.G );
            Assert.Equal( 0, on_line.B );
            Assert.Equal( pixels[100 * 800 + 200], pixels[100 * 800 + 307] );
            Assert.Equal( Color.Black, pixels[115 * 800 + 200] );
            Assert.Equal( Color.Black, pixels[100 * 800 + 313] );
        }
    }
}
