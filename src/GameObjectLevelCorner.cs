/*
 * A static marker at a point on the level boundary, used as a wall end; it never moves, registers
 * no collision shapes and scores nothing.
 */
using Microsoft.Xna.Framework;

namespace Argon {
    public class GameObjectLevelCorner : GameObjectEnemy {

        #region Vars and Init

        private const float Radius = 30f;

        #endregion

        #region Methods

        protected override void Init() {
        }

        protected override void UpdateFrame( float delta_t ) {
        }

        public override void Render( GameRenderOutput output ) {

            float rad = Radius;
            float brightness = 1f;

            for (int i = 0; i < 4; i++) {
                output.Line( m_pos, m_pos, rad, brightness * new Vector4( 0.4111f, 0.3111f, 0.3111f, 1f ) );

                // Each of the four blobs shrinks by 0.8 and brightens by 1.2, so the radii are 30,
                // 24, 19.2 and 15.36.
                rad *= 0.8f;
                brightness *= 1.2f;

            }
        }

        #endregion

        #region Accessors

        protected override int ScorePerKill {
            get { return 0; }
        }

        #endregion
    }
}
