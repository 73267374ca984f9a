using Microsoft.Xna.Framework;

namespace Argon {

    /// <summary>
    /// The common enemy: drifts about the arena, changing direction now and then, kept inside by
    /// the level's walls. One hit kills it.
    /// </summary>
    public class GameObjectWanderer : GameObjectEnemy {

        #region Vars and Init

        private const float Radius = 15f;

        private const float Speed = 70f;

        private Vector2 m_goal_dir;

        private float m_turn_timer;

        private float m_rot_ang;

        #endregion

        #region Methods

        protected override void Init() {
            m_goal_dir = m_dir;
            m_turn_timer = 0f;
            m_rot_ang = 0f;
        }

        public override void AddCollisions( CollisionSystem col_system ) {
            col_system.AddBall( this, m_pos, Radius, CollisionSystem.Type.Enemies );
        }

        public override void OnCollision( GameObject oth_object, Vector2 normal, float depth ) {

            if (oth_object is GameObjectBullet) {
                DoDamage( 1f );
            }

            // The wall gives way by the other half.
            if (oth_object is GameObjectWall) {
                m_pos += normal * (depth * 0.5f);
            }
        }

        protected override void UpdateFrame( float delta_t ) {

            // pick a new heading now and then
            m_turn_timer -= delta_t;
            if (m_turn_timer <= 0f) {
                m_turn_timer = MathUtil.RandFloat( 1f, 3f );
                m_goal_dir = MathUtil.RandDir();
            }
            m_dir = MathUtil.AngularLerp( m_dir, m_goal_dir, 0.02f );

            // move
            m_pos += m_dir * (delta_t * Speed);

            m_rot_ang += delta_t * 2f;
        }

        /// <summary>
        /// The main menu's wanderer: two triangles turning against each other.
        /// </summary>
        public override void Render( GameRenderOutput output ) {
            output.LineCircle( m_pos, Radius, Radius * 0.3f, 3, m_rot_ang, FlashMul * new Vector4( 0.1f, 0.5f, 0.245f, 1f ), true );
            output.LineCircle( m_pos, Radius * 0.9f, Radius * 0.3f, 3, -m_rot_ang * 2.9f, FlashMul * new Vector4( 0.245f, 0.5f, 0.1f, 1f ), true );
        }

        protected override void Died() {
            Services.particles.Splash( m_pos, 40, 1f, 3f, new Vector4( 0.1f, 0.5f, 0.245f, 1f ) );
            GameMain.s_audio.Play( "Enemy_Die_3" );
        }

        #endregion

        #region Accessors

        protected override int ScorePerKill {
            get { return 50; }
        }

        #endregion
    }
}
