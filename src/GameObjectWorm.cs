using System;

using Microsoft.Xna.Framework;

namespace Argon {

    /// <summary>
    /// A head that snakes toward the player with a body of wall links trailing behind it. The first
    /// link is chained to the head, so the whole body goes when the head dies.
    /// </summary>
    public class GameObjectWorm : GameObjectEnemy {

        #region Vars and Init

        private const float Radius = 12f;

        private const float Speed = 90f;

        private const int BodyLinks = 14;

        private const float LinkLength = 14f;

        private static readonly Vector4 BodyColor = new Vector4( 0.3f, 1.2f, 0.9f, 1f );

        private float m_wiggle_ang;

        protected override void Init() {
            m_wiggle_ang = MathUtil.RandFloat( 0f, MathUtil.PI2 );

            // The links are laid out behind the head, each linked after the one before.
            GameObjectWall prev = null;
            for (int i = 1; i <= BodyLinks; i++) {
                GameObjectWall link = Services.pool_walls.New( m_pos - m_dir * (LinkLength * i) );
                link.InitWall( null, null, BodyColor, 8f );
                if (prev == null) {
                    link.ChainedToObject = this;
                }
                else {
                    link.LinkTo( prev, LinkLength );
                }
                prev = link;
            }
        }

        #endregion

        #region Methods

        public override void AddCollisions( CollisionSystem col_system ) {
            col_system.AddBall( this, m_pos, Radius, CollisionSystem.Type.Enemies );
        }

        public override void OnCollision( GameObject oth_object, Vector2 normal, float depth ) {

            if (oth_object is GameObjectBullet) {
                // Five bullet hits kill it.
                DoDamage( 0.2f );
            }
        }

        protected override void UpdateFrame( float delta_t ) {

            // turn toward the player
            Vector2 goal = Services.player.Pos - m_pos;
            if (goal.LengthSquared() > 0.1f) {
                goal.Normalize();
                m_dir = MathUtil.AngularLerp( m_dir, goal, 0.01f );
            }

            // move, swinging from side to side
            m_wiggle_ang += delta_t * 4f;
            float ang = MathUtil.DirToAngle( m_dir ) + (float)Math.Sin( m_wiggle_ang ) * 0.7f;
            m_pos += MathUtil.AngleToDir( ang ) * (delta_t * Speed);
        }

        public override void Render( GameRenderOutput output ) {
            output.Line( m_pos, m_pos, Radius * 2f, FlashMul * new Vector4( 0.2f, 0.8f, 0.6f, 1f ) );
            output.Line( m_pos, m_pos, Radius, FlashMul * new Vector4( 0.6f, 2f, 1.4f, 1f ), true );
        }

        protected override void Died() {
            Services.particles.Splash( m_pos, 150, 2f, 8f, BodyColor );
            GameMain.s_audio.Play( "Enemy_Die_5" );
        }

        #endregion

        #region Accessors

        protected override int ScorePerKill {
            get { return 300; }
        }

        #endregion
    }
}
