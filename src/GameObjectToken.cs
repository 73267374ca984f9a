/*
 * A pickup thrown out when an enemy is hit. It flies off, slows down and is pulled toward the
 * living player more strongly the closer it gets, and is removed when the player or a bomb bullet
 * touches it.
 */
using System;

using Microsoft.Xna.Framework;

namespace Argon {

    public class GameObjectToken : GameObject {

        #region Vars and Init

        private Vector2 m_pos;

        private Vector2 m_pos_last;

        private Vector2 m_vel;

        private bool m_collected;

        #endregion

        #region Methods

        public override void Init( Vector2 pos, Vector2 dir ) {
            m_pos = pos;
            m_pos_last = pos;
            // The dir passed in sets the launch direction, scaled to a speed of 130 to 150 units
            // per second.
            m_vel = dir * MathUtil.RandFloat( 130f, 150f );

            m_collected = false;
        }

        public override void AddCollisions( CollisionSystem col_system ) {
            // Collides with the player and also reacts to bullets, so bomb bullets can collect it.
            col_system.AddBall( this, m_pos, 10f, CollisionSystem.Type.Enemies, CollisionSystem.Type.Player, CollisionSystem.Type.Player | CollisionSystem.Type.Bullets );
        }

        public override void OnCollision( GameObject oth_object, Vector2 normal, float depth ) {

            if (oth_object is GameObjectPlayer) {
                m_collected = true;
            }

            if (oth_object is GameObjectBullet && ((GameObjectBullet)oth_object).Type == GameObjectBullet.BulletType.Bomb) {
                m_collected = true;
            }
        }

        public override bool Update( float delta_t ) {

            // This damping is applied per update, not scaled by delta_t.
            m_vel *= 0.95f;

            if (Services.player.IsAlive) {
                Vector2 player_dir = Services.player.Pos - m_pos;
                float rad = player_dir.Length();

                if (rad > 0.01f) {
                    player_dir.Normalize();
                    // The pull is 1550 at zero distance, falling linearly to 0 at 175; at 87.5
                    // units it is 775.
                    float pull = MathUtil.MapRange( rad, 0f, 175f, 1550f, 0f );
                    m_vel += player_dir * (pull * delta_t);
                }
            }

            // The old position is stored before moving so that Render can draw a streak along this
            // frame's motion.
            m_pos_last = m_pos;

            m_pos += m_vel * delta_t;

            // Stays live until a collision marks it collected.
            return !m_collected;
        }

        public override void Render( GameRenderOutput output ) {
            output.Line( m_pos, m_pos_last, 8f, new Vector4( 1, 1, 1, 0.25f ) );
        }
        #endregion

        #region Accessors

        public override Vector2 Pos {
            get {
                return m_pos;
            }
            set {
                m_pos = value;
            }
        }

        #endregion
    }
}
