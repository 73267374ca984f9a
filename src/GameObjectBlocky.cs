/*
 * An enemy that slowly turns toward the player and crawls forward behind a wall carried in front
 * of it. Once it is inside the spawn radius it starts firing missiles from the shared missile
 * pool. Bullet hits on it deal small amounts of damage through the base enemy class.
 */
using System;
using Microsoft.Xna.Framework;

namespace Argon {

    public class GameObjectBlocky : GameObjectEnemy {

        #region Vars and Init

        private bool m_activated;

        private float m_spawn_timer;

        #endregion

        #region Methods

        protected override void Init() {
            m_activated = false;
            m_spawn_timer = 0f;
        }

        public override void AddCollisions( CollisionSystem col_system ) {
            // The wall capsule and the core ball both register as Enemies against Default; they
            // differ only in the last type argument, which is None for the wall and Bullets for
            // the core.
            col_system.AddCapsule( this, WallPos1, WallPos2, 20f, CollisionSystem.Type.Enemies, CollisionSystem.Type.Default, CollisionSystem.Type.None );
            col_system.AddBall( this, m_pos, 20f, CollisionSystem.Type.Enemies, CollisionSystem.Type.Default, CollisionSystem.Type.Bullets );
        }

        public override void OnCollision( GameObject oth_object, Vector2 normal, float depth ) {

            if (oth_object is GameObjectBullet) {
                // Health starts at 1, so ten bullet hits kill it.
                DoDamage( 0.1f );
            }
        }

        protected override void UpdateFrame( float delta_t ) {
            // turn
            Vector2 goal = Services.player.Pos - m_pos;
            if (goal.Length() > 0.01f) {
                goal.Normalize();
                // The turn rate of 0.004 is applied per update rather than scaled by delta_t, so
                // how fast it turns depends on the frame rate.
                m_dir = MathUtil.AngularLerp( m_dir, goal, 0.004f );
            }

            // move
            m_pos += m_dir * (delta_t * 20f);

            // Activation is one-way: once within SpawnRadius of the origin it keeps firing even if
            // it drifts back out.
            if (!m_activated && m_pos.Length() <= GameLevel.SpawnRadius) {
                m_activated = true;
            }

            // spawn missiles
            if (m_activated) {
                m_spawn_timer -= delta_t;
                if (m_spawn_timer <= 0f) {

                    // After activation the first missile fires on the next update, then one every
                    // 0.3 seconds, each aimed up to 2.3 radians to either side of the computed
                    // angle.
                    m_spawn_timer = 0.3f;

                    float dir = -MathUtil.DirToAngle( m_dir ) + MathUtil.RandFloat( -2.3f, 2.3f );

                    Vector2 vel = MathUtil.AngleToDir( dir );

                    Services.pool_missile.New( m_pos, vel );
                }
            }
        }

        public override void Render( GameRenderOutput output ) {

            // Zero-length lines draw round blobs of the given width: a dim 40-wide halo and a
            // bright 15-wide core, both brightened by FlashMul after a hit.
            output.Line( m_pos, m_pos, 40f, FlashMul * new Vector4( 0.5f, 0.5f, 1.3f, 1 ) );
            output.Line( m_pos, m_pos, 15f, FlashMul * new Vector4( 1.1f, 1.1f, 2.0f, 1 ), true );

            output.Line( WallPos1, WallPos2, 20f, FlashMul * new Vector4( 0.4f, 0.4f, 0.4f, 1 ) );
            output.Line( WallPos1, WallPos2, 5f, FlashMul * new Vector4( 1.4f, 1.4f, 2.0f, 1 ) );
        }

        protected override void Died() {
            Services.particles.Splash( m_pos, 250, 5f, 15f, new Vector4( 1f, 1f, 1.8f, 1f ) );
            GameMain.s_audio.Play( "Enemy_Die_4" );
        }

        #endregion

        #region Accessors

        protected override int ScorePerKill {
            get { return 500; }
        }

        private Vector2 WallPos1 {
            get {
                // The wall centre sits 17.5 units ahead of the body, and its ends lie 30 units to
                // either side along the normal, so the wall is 60 units long across the facing
                // direction.
                return m_pos + m_dir * 17.5f + MathUtil.GetNormal( m_dir ) * 30f;
            }
        }
        private Vector2 WallPos2 {
            get {
                return m_pos + m_dir * 17.5f - MathUtil.GetNormal( m_dir ) * 30f;
            }
        }

        #endregion

    }
}
