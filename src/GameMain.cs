/*
 * Hosts the XNA game loop. The constructor reads command-line flags and asks for an 800 by 600
 * HiDef device, and LoadContent builds the line and glow renderers. Each Update polls the
 * keyboard, mouse and first gamepad into one GameStateInput and hands it to the GameStateRunner,
 * which advances the current state and returns a GameRenderOutput. Draw turns that output into
 * lines, a glow pass and, when debug text is on, timing and collision statistics. The static
 * audio, highscore and background-worker objects are shared with the rest of the game, and setting
 * QuitGame from anywhere makes the next Update exit.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace Argon {

    public class GameMain : Game {

        #region Vars and Init

        public static GameAudio s_audio = new GameAudio();

        public static Highscore s_highscore = new Highscore();

        public static BackgroundWorker s_bg_worker = new BackgroundWorker();

        /// <summary>
        /// Checked at the top of every Update, so setting it to true ends the game on the next
        /// tick.
        /// </summary>
        public static bool QuitGame = false;

        private GraphicsDeviceManager m_graphics;

        private SpriteBatch m_sprite_batch;

        private SpriteFont m_main_font;

        private Effect m_line_effect;

        private LineRenderer m_line_renderer;

        private Effect m_glow_effect;

        private GlowRenderer m_glow_renderer;

        /// <summary>
        /// Each tracker turns a held-button signal into a one-frame press event, so each gets
        /// exactly one SetState per completed Update before its WasPressed is read.
        /// </summary>
        private Keydown_Tracker m_key_f1 = new Keydown_Tracker();
        private Keydown_Tracker m_key_up = new Keydown_Tracker();
        private Keydown_Tracker m_key_down = new Keydown_Tracker();
        private Keydown_Tracker m_key_use_energy = new Keydown_Tracker();
        private Keydown_Tracker m_key_select = new Keydown_Tracker();
        private Keydown_Tracker m_key_start = new Keydown_Tracker();
        private Keydown_Tracker m_mouse_select = new Keydown_Tracker();

        private GameStateRunner m_game_runner;

        private GameStateInput m_state_input;

        private GameRenderOutput m_render_output;

        private bool m_show_debug_txt;

        /// <summary>
        /// Set by each Update that gets past the slow-running check and cleared by Draw. While it
        /// is still set, an Update the framework marks as running slowly returns early, so a frame
        /// is drawn before more catch-up updates run.
        /// </summary>
        private bool m_waiting_for_render;

        public GameMain( string[] args ) {

            // Fullscreen is the default, and any of the three windowed flags turns it off.
            // Unrecognised arguments are only reported on the console, not rejected.
            bool app_fullscreen = true;

            // Read true/false from args
            foreach (string arg in args) {
                switch (arg) {
                    case "-w":
                    case "-windowed":
                    case "--windowed":
                        app_fullscreen = false;
                        break;

                    case "-debug":
                        m_show_debug_txt = true;
                        break;

                    default:
                        Console.WriteLine( "Unknown argument: " + arg );
                        break;
                }
            }

            m_graphics = new GraphicsDeviceManager( this );
            // The back buffer matches the line renderer's 800 by 600, so circles stay round and the
            // mouse aims where the pointer is.
            m_graphics.PreferredBackBufferWidth = 800;
            m_graphics.PreferredBackBufferHeight = 600;
            m_graphics.IsFullScreen = app_fullscreen;
            // LineRenderer's 32-bit index buffer needs the HiDef profile.
            m_graphics.GraphicsProfile = GraphicsProfile.HiDef;

            Components.Add( new GamerServicesComponent( this ) );
            Content.RootDirectory = "Content";
            
            // The flag is static, so it is cleared here so that a value set earlier in the process
            // cannot end this game on its first Update.
            QuitGame = false;
        }

        protected override void Initialize() {

            // The runner is created before base.Initialize, which goes on to call LoadContent;
            // every Update uses it.
            m_game_runner = new GameStateRunner();

            base.Initialize();

            // Show mouse
            IsMouseVisible = true;
        }

        protected override void OnExiting( object sender, ExitingEventArgs args ) {

            // Both the shared background worker and the state runner are told to quit before the
            // framework finishes exiting.
            s_bg_worker.Quit();

            m_game_runner.Quit();

            base.OnExiting( sender, args );
        }

        protected override void LoadContent() {

            // Load rendering system
            m_sprite_batch = new SpriteBatch( GraphicsDevice );
            m_main_font = Content.Load<SpriteFont>( "MainFont" );

            m_line_effect = Content.Load<Effect>( "LineEffect" );
            m_line_renderer = new LineRenderer( m_graphics.GraphicsDevice, m_line_effect, 800, 600 );

            m_glow_effect = Content.Load<Effect>( "GlowEffect" );
            m_glow_renderer = new GlowRenderer( m_graphics.GraphicsDevice, m_glow_effect );

        }

        protected override void UnloadContent() {
        }

        #endregion

        #region Update and Render

        protected override void Update( GameTime gameTime ) {

            // Allow the game to exit
            if (QuitGame) {
                // After asking the framework to exit, the rest of the tick is skipped, so no input
                // is polled and no state is updated.
                Exit();
                return;
            }

            // Audio and highscore are serviced on every tick, including ticks that the
            // slow-running check below cuts short.
            s_audio.Update();
            s_highscore.Update();

            // Add a delay if things are running too far behind
            if (gameTime.IsRunningSlowly && m_waiting_for_render) {
                return;
            }

            m_waiting_for_render = true;

            // Check key excitations
            m_key_f1.SetState( Keyboard.GetState().IsKeyDown( Keys.F1 ) );
            // F1 toggles only on the frame the key goes down, so holding it does not flip the
            // debug text every frame.
            if (m_key_f1.WasPressed()) {
                m_show_debug_txt = !m_show_debug_txt;
            }

            // The left button aims and selects, the right one uses energy.
            MouseState mouse = Mouse.GetState();
            Vector2 mouse_pos = new Vector2( mouse.X, mouse.Y );
            bool mouse_down = mouse.LeftButton == ButtonState.Pressed;
            bool mouse_right_down = mouse.RightButton == ButtonState.Pressed;

            // Build the state input
            m_state_input.Clear();
            m_state_input.delta_t = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Y is negated so that pushing up gives a negative Y, as in screen coordinates. A dead
            // zone of 0.2 on the vector length zeroes small drift: for example (0.1, 0.15) has a
            // length of about 0.18 and becomes zero.
            m_state_input.ctrl_ls = GamePad.GetState( PlayerIndex.One ).ThumbSticks.Left;
            m_state_input.ctrl_ls = new Vector2( m_state_input.ctrl_ls.X, -m_state_input.ctrl_ls.Y );
            if (m_state_input.ctrl_ls.Length() < 0.2f) {
                m_state_input.ctrl_ls = Vector2.Zero;
            }

            // The right stick gets the same flip and dead zone as the left.
            m_state_input.ctrl_rs = GamePad.GetState( PlayerIndex.One ).ThumbSticks.Right;
            m_state_input.ctrl_rs = new Vector2( m_state_input.ctrl_rs.X, -m_state_input.ctrl_rs.Y );
            if (m_state_input.ctrl_rs.Length() < 0.2f) {
                m_state_input.ctrl_rs = Vector2.Zero;
            }

            m_state_input.mouse_pos = mouse_pos;

            // Mouse/keyboard control when it's used: Track arrow movement
            Vector2 screen_center = new Vector2( m_graphics.GraphicsDevice.PresentationParameters.BackBufferWidth * 0.5f, m_graphics.GraphicsDevice.PresentationParameters.BackBufferHeight * 0.5f );
            m_state_input.SetMouseKBControls( Keyboard.GetState(), mouse_pos, mouse_down, screen_center );

            // Mouse / keyboard buttons
            m_mouse_select.SetState( mouse_down );
            // Only the left-button press edge becomes an event; the held state goes to
            // SetMouseKBControls separately.
            m_state_input.m_event_mouse_button = m_mouse_select.WasPressed();

            // Detect energy use
            m_key_use_energy.SetState( mouse_right_down
                || GamePad.GetState( PlayerIndex.One ).Triggers.Left > 0.5f
                || GamePad.GetState( PlayerIndex.One ).Triggers.Right > 0.5f
                || Keyboard.GetState().IsKeyDown( Keys.Space ) );
            m_state_input.use_energy = m_key_use_energy.WasPressed();

            // Detect menu direction changes
            m_key_up.SetState( GamePad.GetState( PlayerIndex.One ).DPad.Up == ButtonState.Pressed
                || GamePad.GetState( PlayerIndex.One ).ThumbSticks.Left.Y > 0.2f
                || Keyboard.GetState().IsKeyDown( Keys.Up )
                || Keyboard.GetState().IsKeyDown( Keys.W ) );

            m_state_input.m_event_move_up = m_key_up.WasPressed();

            m_key_down.SetState( GamePad.GetState( PlayerIndex.One ).DPad.Down == ButtonState.Pressed
                || GamePad.GetState( PlayerIndex.One ).ThumbSticks.Left.Y < -0.2f
                || Keyboard.GetState().IsKeyDown( Keys.Down )
                || Keyboard.GetState().IsKeyDown( Keys.S ) );

            m_state_input.m_event_move_down = m_key_down.WasPressed();

            // Detect select event
            m_key_select.SetState( GamePad.GetState( PlayerIndex.One ).Buttons.A == ButtonState.Pressed
                                 || Keyboard.GetState().IsKeyDown( Keys.Enter ) );
            m_state_input.m_event_move_select = m_key_select.WasPressed();

            // Detect start/back event
            m_key_start.SetState( GamePad.GetState( PlayerIndex.One ).Buttons.Start == ButtonState.Pressed
                                 || Keyboard.GetState().IsKeyDown( Keys.Escape ) );
            m_state_input.m_event_move_start = m_key_start.WasPressed();
            
            // Run the game state
            m_render_output = m_game_runner.Update( ref m_state_input );

            base.Update( gameTime );
        }

        protected override void Draw( GameTime gameTime ) {

            // Only the line and glow passes fall between the two timestamps, so the debug text
            // drawn afterwards is not part of the reported render time.
            DateTime watch_start = DateTime.Now;

            GraphicsDevice.Clear( Color.Black );
            
            // Render game
            if (m_render_output != null) {
                m_line_renderer.Render( m_render_output.render_lines );
            }

            m_glow_renderer.RenderGlow();

            DateTime watch_end = DateTime.Now;

            // Debug stats
            if (m_render_output != null && m_show_debug_txt) {
                m_sprite_batch.Begin();
                // Each debug line is placed 16 pixels below the one before, starting at y = 20.
                float y = 20f;

                WriteText( y, "State loop update time: {0} (Game update: {1}, collisions (add/test/report): {2}/{3}/{4}, render: {5})",
                    m_render_output.time_game_update,
                    m_render_output.time_game_gameupdate,
                    m_render_output.time_game_gamecollisions_add,
                    m_render_output.time_game_gamecollisions_do,
                    m_render_output.time_game_gamecollisions_report,
                    m_render_output.time_game_gamerender );

                y += 16f;

                WriteText( y, "[Collisions] {0} objs, {1} cell adds, {2} c-pairs, {3} dups skipped, {4} c2c tests, {5} hits",
                    m_render_output.stat_collisions.CollisionObjects,
                    m_render_output.stat_collisions.CellAddCount,
                    m_render_output.stat_collisions.CollisionPairs,
                    m_render_output.stat_collisions.DuplicateTests,
                    m_render_output.stat_collisions.CapsuleTests,
                    m_render_output.stat_collisions.Collisions );

                y += 16f;

                WriteText( y, "Render time: {0} ({1} lines)",
                    (float)(watch_end - watch_start).TotalMilliseconds,
                    m_render_output.render_lines.Count );

                y += 16f;

                m_sprite_batch.End();
            }

            // A frame has now been drawn, so the next Update may run even if the framework reports
            // it is running slowly.
            m_waiting_for_render = false;

            base.Draw( gameTime );
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Draws the formatted text twice: first in black, offset 2 pixels right and down as a
        /// shadow, then in white at (20, y) on top.
        /// </summary>
        private void WriteText( float y, string fmt, params object[] args ) {

            string text = string.Format( fmt, args );

            m_sprite_batch.DrawString( m_main_font, text, new Vector2( 22f, y + 2f ), Color.Black );
            m_sprite_batch.DrawString( m_main_font, text, new Vector2( 20f, y ), Color.White );
        }

        #endregion

        #region Keydown Tracker

        /// <summary>
        /// An edge detector: WasPressed is true only when the latest SetState was true and the one
        /// before it was false. For the inputs false, true, true it reports false, true, false.
        /// </summary>
        private class Keydown_Tracker {
            
            private bool status;
            
            private bool prev_status;

            public void SetState( bool new_status ) {
                prev_status = status;
                status = new_status;
            }

            public bool WasPressed() {
                return (!prev_status) && status;
            }
        }

        #endregion


    }
}
