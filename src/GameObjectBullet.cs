/*
 * Moves and draws one pooled projectile; setting its type resets radius, speed and lifetime.
 * Plasma shots fly straight along the init direction and keep their last position for a streak. A
 * bomb stays in place and grows its radius as an expanding ring. Update returns false once the
 * lifetime runs out, which the pool takes as the signal to recycle the bullet. Plasma shots end
 * early through OnCollision or BulletHit, while bombs ignore collisions and run their full
 * lifetime.
 */
using System;
using Microsoft.Xna.Framework;
namespace Argon
{
    public class GameObjectBullet : GameObject
    {
        /// <summary>
        /// Values count up from 0 in a fixed order that is marked as significant, so new values
        /// should not be inserted between existing ones.
        /// </summary>
        public enum BulletType
        {
            // NOTICE: THESE ARE ORDERED!
            PlasmaRed = 0,
            PlasmaGreen,
            PlasmaYellow,
            PlasmaBlue,
            Bomb,
        }

        BulletType m_type;
        Vector2 m_pos, m_last_pos;

        Vector2 m_dir;

        float m_radius;
        float m_bullet_speed;
        float m_time_left;

        float m_arg1, m_arg2;

        public BulletType Type
        {
            get { return m_type; }
            set 
            {
                m_type = value;
                // Setting Type overwrites the lifetime, so any custom lifetime must be set after
                // it, as InitBomb does.
                m_arg1 = m_arg2 = 0.0f;
                switch (m_type)
                {
                    case BulletType.PlasmaRed: 
                    // Any unlisted value falls back to the red shot's settings.
                    default: 
                        m_radius = 2.5f;
                        m_bullet_speed = 500.0f;
                        m_time_left = 1.0f;
                        break;
                    case BulletType.PlasmaGreen:
                    case BulletType.PlasmaYellow:
                    case BulletType.PlasmaBlue:
                        m_radius = 5.0f;
                        m_bullet_speed = 500.0f;
                        m_time_left = 1.0f;
                        break;
                    case BulletType.Bomb:
                        m_radius = 0.0f;
                        m_bullet_speed = 1250.0f;
                        // With zero lifetime, a bomb that only had its Type set would end on its
                        // first Update; InitBomb supplies the real lifetime afterwards.
                        m_time_left = 0.0f;
                        break;
                }
            }
        }

        public override Vector2 Pos { get { return m_pos; } set { m_pos = value; } }

        public override void Init(Vector2 pos, Vector2 dir)
        {
            m_last_pos = m_pos = pos;
            m_dir = dir;
            // Every init resets the bullet to a red plasma shot; callers change Type afterwards if
            // they need another kind.
            Type = BulletType.PlasmaRed;
        }

        public void InitBomb(float power)
        {
            Type = BulletType.Bomb;
            // Power 10 gives 0.3 s, and at 1250 units per second the ring grows to a radius of
            // about 375.
            m_time_left = power * 0.03f;
        }

        public void BulletHit()
        {
            // The bullet ends on its next Update, because the lifetime check there uses <= 0.
            m_time_left = 0.0f;
        }

        public override void AddCollisions(CollisionSystem col_system)
        {
            col_system.AddBall(this, m_pos, m_radius, CollisionSystem.Type.Bullets);
        }

        public override void OnCollision(GameObject oth_object, Vector2 normal, float depth)
        {
            // Bombs never stop on contact, so one ring can hit many objects.
            if (m_type == BulletType.Bomb) return;

            // Plasma shots pass through other bullets, the player and tokens; any other object
            // stops them.
            if (oth_object is GameObjectBullet ||
                oth_object is GameObjectPlayer ||
                oth_object is GameObjectToken) return;

            m_time_left = 0.0f;
        }

        public override bool Update(float delta_t)
        {
            // The lifetime check runs before movement, so a shot that ends this frame neither
            // moves nor grows.
            m_time_left -= delta_t;
            if (m_time_left <= 0.0f)
                return false;

            switch (m_type)
            {
                case BulletType.PlasmaRed:
                case BulletType.PlasmaGreen:
                case BulletType.PlasmaYellow:
                case BulletType.PlasmaBlue:
                    // Keeping the previous position lets Render draw the red shot as a line from
                    // last frame's spot to the current one.
                    m_last_pos = m_pos;
                    m_pos += m_dir * (m_bullet_speed * delta_t);
                    break;
                case BulletType.Bomb:
                    m_radius += m_bullet_speed * delta_t;
                    break;
            }

            return true;
        }

        public override void Render(GameRenderOutput output)
        {
            switch (m_type)
            {
                case BulletType.PlasmaRed:
                    output.Line(m_pos, m_last_pos, 5.0f, new Vector4(2,0.3f,0.1f,1));
                    break;
                case BulletType.PlasmaGreen:
                    // Start and end are the same point, so these shots have no streak, only the
                    // line width.
                    output.Line(m_pos, m_pos, 10.0f, new Vector4(0.3f, 2.0f, 0.1f, 1));
                    break;
                case BulletType.PlasmaYellow:
                    output.Line(m_pos, m_pos, 10.0f, new Vector4(2.0f, 2.0f, 0.3f, 1));
                    break;
                case BulletType.PlasmaBlue:
                    output.Line(m_pos, m_pos, 10.0f, new Vector4(0.7f, 0.7f, 2.0f, 1));
                    break;
                case BulletType.Bomb:
                {
                    float frac = 1.0f;
                    // The loop runs once, so only one ring is drawn, at full size and brightness.
                    for (int i = 0; i < 1; i++)
                    {
                        output.LineCircle(m_pos, m_radius*frac, 15.0f*frac,
                            60, 0.0f, frac*1.0f*new Vector4(1.06244f, 1.04133f, 1.4132f, 1.0f), true);
                        frac *= 0.95f;
                    }
                } break;
            }
        }
    }
}
