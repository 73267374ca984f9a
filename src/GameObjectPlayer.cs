using System;

using Microsoft.Xna.Framework;

namespace Argon {

    /// <summary>
    /// The player's ship. It stays in its pool while dead, since GameServices holds it, and comes
    /// back after RespawnTime while lives remain.
    /// </summary>
    public class GameObjectPlayer : GameObject {

        #region Vars and Init

        private const float Radius = 10f;

        private const float Speed = 250f;

        private const float FireInterval = 0.1f;

        private const float RespawnTime = 2f;

        /// <summary>
        /// Grid step of the ship drawing, which follows LineFont's ship glyph.
        /// </summary>
        private const float ShipScale = 5f;

        public Vector2 stick_control;

        public Vector2 stick_shoot;

        public bool stick_use_energy;

        private Vector2 m_pos;

        private Vector2 m_dir;

        private bool m_alive;

        private float m_fire_timer;

        private float m_weapon_energy;

        private float m_respawn_timer;

        public override void Init( Vector2 pos, Vector2 dir ) {
            m_pos = pos;
            m_dir = dir;
            m_alive = true;
            m_fire_timer = 0f;
            m_weapon_energy = 0f;
            m_respawn_timer = 0f;
        }

        #endregion

        #region Methods

        public override void AddCollisions( CollisionSystem col_system ) {
            // Owning Enemies too lets walls and tokens hear the ship, and enemies and tokens
            // declare Enemies as their own type; bullets neither hit it nor are hit by it.
            if (m_alive) {
                col_system.AddBall( this, m_pos, Radius, CollisionSystem.Type.Player | CollisionSystem.Type.Enemies,
                    CollisionSystem.Type.Enemies | CollisionSystem.Type.Walls, CollisionSystem.Type.Enemies | CollisionSystem.Type.Walls );
            }
        }

        public override void OnCollision( GameObject oth_object, Vector2 normal, float depth ) {
            if (!m_alive) {
                return;
            }

            if (oth_object is GameObjectToken) {
                Services.session.CollectToken();
            }
            else if (oth_object is GameObjectWall) {
                // Collision resolution; the wall gives way by the same amount.
                m_pos += normal * (depth * 0.5f);
            }
            else if (oth_object is GameObjectEnemy) {
                GameObjectEnemy enemy = (GameObjectEnemy)oth_object;
                if (enemy.IsAlive && enemy.CanHitPlayer) {
                    Die();
                }
            }
        }

        private void Die() {
            m_alive = false;
            m_respawn_timer = RespawnTime;
            Services.session.lives--;

            Services.particles.Splash( m_pos, 200, 2f, 10f, new Vector4( 1.3f, 1.3f, 0.8f, 1f ) );
            GameMain.s_audio.Play( "Player_Die" );
        }

        public override bool Update( float delta_t ) {

            if (!m_alive) {
                if (Services.session.lives > 0) {
                    m_respawn_timer -= delta_t;
                    if (m_respawn_timer <= 0f) {
                        m_alive = true;
                    }
                }
                return true;
            }

            // move, and turn to face where it goes
            Vector2 move = stick_control;
            if (move.LengthSquared() > 1f) {
                move.Normalize();
            }
            m_pos += move * (Speed * delta_t);
            if (move.LengthSquared() > 0.01f) {
                m_dir = MathUtil.AngularLerp( m_dir, move, 0.3f );
            }

            // The energy floor right under the ship powers the weapon up.
            m_weapon_energy += Services.level.UseEnergy( m_pos, GameLevel.PlayerWeaponEnergyUseRadius, true );
            m_weapon_energy = Math.Min( m_weapon_energy, GameSession.MaxWeaponEnergy );

            // fire
            m_fire_timer -= delta_t;
            if (stick_shoot.LengthSquared() > 0f && m_fire_timer <= 0f) {
                m_fire_timer = FireInterval;

                Vector2 shoot_dir = Vector2.Normalize( stick_shoot );
                GameObjectBullet bullet = Services.pool_bullets.New( m_pos, shoot_dir );
                bullet.Type = (GameObjectBullet.BulletType)Math.Min( (int)m_weapon_energy, (int)GameObjectBullet.BulletType.PlasmaBlue );
            }

            // The energy around the ship is what a bomb would spend.
            Services.session.energy = Math.Min( Services.level.UseEnergy( m_pos, GameLevel.PlayerEnergyUseRadius, false ), GameSession.MaxEnergy );
            if (stick_use_energy && Services.session.energy >= GameLevel.PlayerEnergyThreshold) {
                float power = Math.Min( Services.level.UseEnergy( m_pos, GameLevel.PlayerEnergyUseRadius, true ), GameSession.MaxEnergy );
                Services.pool_bullets.New( m_pos ).InitBomb( power );
            }

            return true;
        }

        /// <summary>
        /// LineFont's ship glyph, nose first along the facing: a spine from the nose to the tail,
        /// and two wing points each joined to four points down the spine.
        /// </summary>
        public override void Render( GameRenderOutput output ) {
            if (!m_alive) {
                return;
            }

            Vector4 color = new Vector4( 1.3f, 1.3f, 0.8f, 1f );
            Vector2 fwd = m_dir * ShipScale;
            Vector2 side = MathUtil.GetNormal( m_dir ) * ShipScale;

            output.Line( m_pos + fwd * 2f, m_pos - fwd * 2f, 3f, color );
            for (int i = 1; i <= 4; i++) {
                Vector2 spine = m_pos + fwd * (2 - i);
                output.Line( m_pos - fwd - side, spine, 3f, color );
                output.Line( m_pos - fwd + side, spine, 3f, color );
            }
        }

        #endregion

        #region Accessors

        public bool IsAlive {
            get {
                return m_alive;
            }
        }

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
