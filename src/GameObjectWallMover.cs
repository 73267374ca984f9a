/*
 * Drives one of a pair of enemies that chase the player together. A bullet hit damages both, and a
 * minimum-distance constraint keeps them at least 200 apart. Each frame a mover steps toward the
 * player, scaled by its share of the pair's total distance, so the farther one closes faster.
 * OtherMover must be set after Init clears it and before the first collision or update, since both
 * use it.
 */
using System;
using Microsoft.Xna.Framework;

namespace Argon
{
    public class GameObjectWallMover : GameObjectEnemy
    {
        float m_radius;
        float m_render_ang;

        protected override int ScorePerKill
        {
            get { return 250; }
        }

        public GameObjectWallMover OtherMover;

        protected override void Init()
        {
            m_radius = 15.0f;
            m_render_ang = 0.0f;
            // Cleared on reuse; the partner is assigned outside Init.
            OtherMover = null;

            Services.particles.Splash(m_pos, 60, 1.5f, 2.5f, 
                new Vector4(0.5361f, 0.5f, 0.245f, 1.0f));
        }

        public override void AddCollisions(CollisionSystem col_system)
        {
            col_system.AddBall(this, m_pos, m_radius, CollisionSystem.Type.Enemies);
        }

        public override void OnCollision(GameObject oth_object, Vector2 normal, float depth)
        {
            if (oth_object is GameObjectBullet)
            {
                // Each bullet hit damages both movers by the same amount, so the pair loses health
                // together.
                DoDamage(0.05f);
                OtherMover.DoDamage(0.05f);
            }
            // Walls do not push the mover; any other contact pushes it by 20% of the depth.
            if (oth_object is GameObjectWall) return;
            
            m_pos += normal * (depth * 0.2f);
        }

        protected override void UpdateFrame(float delta_t)
        {
            m_render_ang += delta_t * 4.0f;

            Vector2 chase_dir = Services.player.Pos - m_pos;
            Vector2 chase_dir_oth = Services.player.Pos - OtherMover.m_pos;
            float length = chase_dir.Length();
            float length_oth = chase_dir_oth.Length();

            // Skips the step when the mover sits almost on the player, so a near-zero vector is
            // not normalized.
            if (chase_dir.LengthSquared() > 0.1f)
            {
                chase_dir.Normalize();

                // This is a total hax. but physics does not work
                float frac = length / (length + length_oth);
                

                m_pos += chase_dir * (4.0f * frac);
            }

            // Try to stay apart from your buddy :)
            VerletConstraints.SoftDistanceConstraintMin(ref m_pos, ref OtherMover.m_pos, 200.0f, 0.3f);
        }

        public override void Render(GameRenderOutput output)
        {
            output.LineCircle(m_pos, m_radius, m_radius * 0.7f, 4, m_render_ang,
                FlashMul * new Vector4(1.7f, 0.81230f, 0.12340f, 1.0f), true);
        }

        protected override void Died()
        {
            Services.particles.Splash(m_pos, 60, 1.0f, 4.0f,
                new Vector4(1.7f, 0.81230f, 0.12340f, 1.0f));

            GameMain.s_audio.Play("Enemy_Die_1");
        }
    }
}
