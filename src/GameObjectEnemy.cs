/*
 * Shared lifecycle for enemies. The sealed Init and Update set common state and call the subclass
 * hooks Init, UpdateFrame and Died. Health, hit flash and age live here, and DoDamage handles hit
 * side effects while a kill is scored on the next update.
 */
using Microsoft.Xna.Framework;

namespace Argon {
    public abstract class GameObjectEnemy : GameObject {

        #region Vars and Init

        private const float FlashTime = 0.075f;

        protected Vector2 m_pos;

        protected Vector2 m_dir;

        protected float m_health;

        protected float m_death_energy_area;

        protected float m_flash_time;

        private float m_age;

        #endregion

        #region Methods

        public sealed override void Init( Vector2 pos, Vector2 dir ) {
            m_pos = pos;
            m_dir = dir;
            m_health = 1f;
            m_death_energy_area = 75f;
            m_flash_time = 0f;
            m_age = 0f;

            // The subclass hook runs after the defaults, so it can override them; the missile
            // shrinks its death energy area this way.
            Init();
        }

        protected virtual void Init() {
        }

        public sealed override bool Update( float delta_t ) {

            // Movement stops once health reaches zero, but age and flash still advance.
            if (IsAlive) {
                UpdateFrame( delta_t );
            }

            m_age += delta_t;

            if (m_flash_time > 0f) {
                m_flash_time -= delta_t;
            }

            // Any update while health is zero runs Died and adds ScorePerKill; the false return
            // value reports that the object is no longer live.
            if (!IsAlive) {
                Died();

                Services.session.AddScore( ScorePerKill );
            }

            return IsAlive;
        }

        protected abstract void UpdateFrame( float delta_t );

        protected virtual void Died() {
        }

        public virtual void DoDamage( float amt ) {

            m_health -= amt;
            m_flash_time = FlashTime;

            // Every hit, not only a fatal one, notifies the level and spawns a token at the
            // enemy's position.
            Services.level.NotifyDeath( m_pos, m_death_energy_area );

            Services.SpawnToken( Pos );

            if (IsAlive) {
                GameMain.s_audio.Play( "Enemy_Hit" );
            }
        }

        #endregion

        #region Accessors

        protected abstract int ScorePerKill { get; }

        protected float FlashMul {
            get {
                // Right after a hit the flash time is 0.075, which maps to 3x brightness, falling
                // toward 1x as the flash runs out.
                return MathUtil.MapRange( m_flash_time, 0f, FlashTime, 1f, 3f );
            }
        }

        public virtual bool CanHitPlayer {
            get {
                // Enemies cannot hurt the player during their first second of life.
                return m_age > 1f;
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

        public bool IsAlive {
            get {
                return m_health > 0f;
            }
        }

        #endregion

    }
}
