/*
 * Runs a round of play. The constructor builds the shared services, the player at the origin, the
 * spawner, the HUD and a ring of level walls. Each Update first waits for the background collision
 * job started the frame before, then applies its results, registers fresh collision shapes, starts
 * a new job and updates all object pools while that job runs. Results are therefore applied one
 * frame after the positions they were computed from. Rendering runs every call, and state changes
 * to the main or pause menu leave by GameStateChangeException.
 */
using System;

using Microsoft.Xna.Framework;

namespace Argon {
    public class GameStateMainGame : GameState {

        #region Vars and Init

        private GameServices m_services;

        private GameLevelSpawner m_spawner;

        private CollisionSystem m_collision_system;

        private GameHUD m_hud;

        private Vector2 m_cam_pos;

        private System.Diagnostics.Stopwatch m_watch_update = new System.Diagnostics.Stopwatch();

        private System.Diagnostics.Stopwatch m_watch_collisions_add = new System.Diagnostics.Stopwatch();

        private System.Diagnostics.Stopwatch m_watch_collisions_do = new System.Diagnostics.Stopwatch();

        private System.Diagnostics.Stopwatch m_watch_collisions_report = new System.Diagnostics.Stopwatch();

        private System.Diagnostics.Stopwatch m_watch_render = new System.Diagnostics.Stopwatch();

        private float m_end_of_game_timer;

        private BackgroundWork m_work_do_collisions;

        private BackgroundWork m_work_collect_collisions;

        public GameStateMainGame() {
            GameMain.s_audio.PlayGameMusic();

            m_services = new GameServices();

            // The player starts at the origin facing up (negative Y is up on screen).
            m_services.player = m_services.pool_player.New( new Vector2( 0f, 0f ), new Vector2( 0f, -1f ) );

            m_spawner = new GameLevelSpawner( m_services );

            m_collision_system = new CollisionSystem();

            m_hud = new GameHUD( m_services );

            m_cam_pos = m_services.player.Pos;

            // Twelve corners on a circle of the level radius, joined by walls, form the arena
            // border.
            SpawnWalls( GameLevel.Radius, GameLevel.Radius, 12 );

            m_work_do_collisions = new BackgroundWork( delegate {
                m_watch_collisions_do.Reset();
                m_watch_collisions_do.Start();
                {
                    m_collision_system.DoCollisions();
                }
                m_watch_collisions_do.Stop();
            } );

            // Times its work with the same stopwatch as the other job, so the figure reported as
            // collision time covers this collect job.
            m_work_collect_collisions = new BackgroundWork( delegate {
                m_watch_collisions_do.Reset();
                m_watch_collisions_do.Start();
                {
                    m_collision_system.CollectCollisions();
                }
                m_watch_collisions_do.Stop();
            } );
        }

        public void Deinit() {
        }

        public void Update( GameStateInput input, GameRenderOutput output ) {

            // Get actual timings from the bg worker
            GameMain.s_bg_worker.WaitUntilDone();
            output.time_game_gamecollisions_do = m_watch_collisions_do.ElapsedMilliseconds;
            output.stat_collisions = m_collision_system.LastStats;

            m_watch_update.Reset();
            m_watch_collisions_add.Reset();
            m_watch_collisions_do.Reset();
            m_watch_collisions_report.Reset();
            m_watch_render.Reset();

            // With a zero time step, nothing is simulated and the frame is only drawn.
            if (input.delta_t > 0f) {
                UpdateFrame( input );
            }

            RenderFrame( input, output );

            output.time_game_gameupdate = m_watch_update.ElapsedMilliseconds;
            output.time_game_gamecollisions_add = m_watch_collisions_add.ElapsedMilliseconds;
            output.time_game_gamecollisions_report = m_watch_collisions_report.ElapsedMilliseconds;
            output.time_game_gamerender = m_watch_render.ElapsedMilliseconds;
        }

        private void UpdateFrame( GameStateInput input ) {

            // Apply the collisions found by the background job in the previous frame
            m_watch_collisions_report.Start();
            {
                m_collision_system.ApplyCollisions();
            }
            m_watch_collisions_report.Stop();

            // Add the collision shapes of all objects
            m_watch_collisions_add.Start();
            {
                // Shapes are rebuilt from scratch each frame from the objects' current positions,
                // after the previous results have been applied.
                m_collision_system.Clear();
                for (int i = 0; i < m_services.object_pools.Count; i++) {
                    m_services.object_pools[i].AddAllCollisions( m_collision_system );
                }
            }
            m_watch_collisions_add.Stop();

            // Start a background job to collect the collisions
            GameMain.s_bg_worker.StartJob( m_work_collect_collisions );

            m_watch_update.Start();

            // Update the player controls
            m_services.player.stick_control = input.ctrl_ls;
            m_services.player.stick_shoot = input.ctrl_rs;
            m_services.player.stick_use_energy = input.use_energy;

            // Update new entities
            m_spawner.Update( input.delta_t );

            // Update all objects
            for (int i = 0; i < m_services.object_pools.Count; i++) {
                m_services.object_pools[i].UpdateAll( input.delta_t );
            }

            // Update the level effects
            m_services.level.Update( input.delta_t );

            // Update the camera
            m_cam_pos = Vector2.Lerp( m_cam_pos, m_services.player.Pos, 0.3f );

            // Check if the game has ended
            if (!m_services.player.IsAlive && m_services.session.lives == 0) {
                // The game ends only after the player has been dead with no lives left for 4
                // seconds in a row; any frame where this does not hold resets the timer.
                m_end_of_game_timer += input.delta_t;
                if (m_end_of_game_timer >= 4f) {
                    // The session's highscore is recorded before switching to the main menu.
                    GameMain.s_highscore.Score = m_services.session.highscore;
                    throw new GameStateChangeException( new GameStateMainMenu() );
                }
            }
            else {
                m_end_of_game_timer = 0f;
            }

            // Check if we should pause the game
            if (input.m_event_move_start) {
                // The pause menu is given this state.
                throw new GameStateChangeException( new GameStatePauseMenu( this ) );
            }

            m_watch_update.Stop();
        }

        private void RenderFrame( GameStateInput input, GameRenderOutput output ) {

            m_watch_render.Start();

            // The offset puts the camera at the centre of the 800 by 600 view; it is reset to zero
            // before the HUD so the HUD draws in screen coordinates.
            output.screen_offset = new Vector2( 400, 300 ) - m_cam_pos;

            m_services.level.Render( output );

            m_spawner.Render( output );

            m_services.particles.UpdateAndRender( input.delta_t, output );

            // Render all objects
            for (int i = 0; i < m_services.object_pools.Count; i++) {
                m_services.object_pools[i].RenderAll( output );
            }

            output.screen_offset = Vector2.Zero;

            m_hud.UpdateAndRender( input.delta_t, output );

            m_watch_render.Stop();
        }

        private void SpawnWalls( float rad_x, float rad_y, int amt ) {

            // Spawn some corners
            GameObjectLevelCorner[] corners = new GameObjectLevelCorner[amt];
            for (int i = 0; i < amt; i++) {
                // The corners are evenly spaced, every 30 degrees for 12, on an ellipse with radii
                // rad_x and rad_y, which is a circle when both are equal.
                float ang = MathHelper.TwoPi * i / amt;
                float xx = (float)Math.Cos( ang ) * rad_x;
                float yy = (float)Math.Sin( ang ) * rad_y;

                corners[i] = m_services.pool_level_corners.New( new Vector2( xx, yy ) );
            }

            // Join corners with walls
            for (int i = 0; i < amt; i++) {
                GameObjectLevelCorner a = corners[i];
                // The modulo joins the last corner back to the first, closing the ring.
                GameObjectLevelCorner b = corners[(i + 1) % amt];

                // Spawn a wall
                m_services.SpawnWall( a, b, 12, new Vector4( 1.4f, 1f, 1.2f, 1f ), 30f );
            }
        }

        #endregion

    }
}
