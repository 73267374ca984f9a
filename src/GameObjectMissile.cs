/*
 * A small homing enemy that steers toward the player at a fixed speed while spinning its drawn
 * shape. One bullet hit kills it, and any contact pushes it out of overlap.
 */
using System;

using Microsoft.Xna.Framework;

namespace Argon {

    public class GameObjectMissile : GameObjectEnemy {

        #region Vars and Init

        private float m_ang;

        private float m_ang_speed;

        #endregion
        #region Methods

        protected override void Init() {

            // Smaller than the base 75 set in the sealed Init, which runs just before this hook.
            m_death_energy_area = 35f;

            m_ang = 0f;

            // Spawn
            m_ang_speed = MathUtil.RandFloat( 6f, 14f );
            if (MathUtil.RandFloat() < 0.5f) {
                // The spin rate is 6 to 14 radians per second, in a random direction.
                m_ang_speed = -m_ang_speed;
            }
        }

        public override void AddCollisions( CollisionSystem col_system ) {
            col_system.AddBall( this, m_pos, 5f, CollisionSystem.Type.Enemies );
        }

        public override void OnCollision( GameObject oth_object, Vector2 normal, float depth ) {

            if (oth_object is GameObjectBullet) {
                DoDamage( 1f );
            }

            // Collision resolution
            m_pos += normal * (depth * 0.5f);
        }

        protected override void UpdateFrame( float delta_t ) {

            // turn
            Vector2 goal = Services.player.Pos - m_pos;
            if (goal.LengthSquared() > 0.1f) {
                goal.Normalize();
                // Turns far faster than the blocky enemy (0.025 per update against 0.004), and
                // like it the turn is not scaled by delta_t.
                m_dir = MathUtil.AngularLerp( m_dir, goal, 0.025f );
            }

            // move
            m_pos += m_dir * (delta_t * 120f);

            m_ang += m_ang_speed * delta_t;
        }

        public override void Render( GameRenderOutput output ) {
            output.LineCircle( m_pos, 5f, 3f, 2, m_ang, new Vector4( 1, 1, 2, 1f ) );
            // The second circle is a quarter turn ahead of the first, so the two form a spinning
            // cross-like shape.
            output.LineCircle( m_pos, 5f, 3f, 2, m_ang + MathHelper.PiOver2, new Vector4( 1, 1, 2, 1f ) );
        }

        protected override void Died() {
            Services.particles.Splash( m_pos, 20, 1f, 2f, new Vector4( 0.1f, 0.5f, 1.245f, 1f ) );
            GameMain.s_audio.Play( "Enemy_Die_2" );
        }

        #endregion

        #region Accessors

        protected override int ScorePerKill {
            get { return 25; }
        }

        #endregion
    }
}
