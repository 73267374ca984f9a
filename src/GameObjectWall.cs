/*
 * Simulates one link in a chain of walls, each with a Verlet point and pointers to its neighbours.
 * A segment runs from its own point to the next link's point, so the last link is a zero-length
 * capsule. Update moves the point, pulls it toward the rest length from the next link, and can pin
 * it to an object. When that object is a dead enemy, every link in the chain is marked dead. Dead
 * links spray particles and return false so the pool frees them. Collisions push the point by part
 * of the depth, based on what hit it.
 */
using System;
using Microsoft.Xna.Framework;

namespace Argon
{
    public class GameObjectWall : GameObject
    {
        public Verlet Pos1 = new Verlet();
        /// <summary>
        /// With no next link, the end is the same as the start.
        /// </summary>
        public Verlet Pos2 { get { return m_next_wall == null ? Pos1 : m_next_wall.Pos1; } }


        Vector4 m_color;
        float m_radius;

        /// <summary>
        /// When set, Update snaps this link to the object's position each frame, after the physics
        /// step.
        /// </summary>
        GameObject m_chained_to_object;
        
        GameObjectWall m_next_wall;
        GameObjectWall m_prev_wall;

        float m_rest_length;

        bool m_is_wall_dead = false;
        public bool is_level_wall = false;

        public override Vector2 Pos
        {
            get { return Pos1.cur; }
            set { Pos1.cur = value; }
        }

        public GameObject ChainedToObject
        {
            get { return m_chained_to_object; }
            set { m_chained_to_object = value; }
        }

        public GameObjectWall NextWall { get { return m_next_wall; } }
        public GameObjectWall PrevWall { get { return m_prev_wall; } }

        /// <summary>
        /// Pooled objects are reused, so every link field is reset here.
        /// </summary>
        public override void Init(Vector2 pos, Vector2 dir)
        {
            Pos1.Reset(pos);
            m_radius = 1.0f;
            m_chained_to_object = null;
            m_next_wall = null;
            m_prev_wall = null;
            m_rest_length = 0.0f;
            m_is_wall_dead = false;
            is_level_wall = false;
        }

        public void InitWall(GameObjectWall prev, GameObjectWall next, Vector4 color, float radius)
        {
            m_color = color;
            m_radius = radius;

            m_prev_wall = prev;
            m_next_wall = next;

            // Rest length comes from the current positions, so both points must be placed before
            // InitWall is called.
            m_rest_length = Vector2.Distance(Pos1.cur, Pos2.cur);
        }

        public void KillWall()
        {
            // Stops a repeated kill from relinking the neighbours a second time.
            if (m_is_wall_dead) return;

            m_is_wall_dead = true;
            // Joins the two neighbours past this link; this link's own pointers are left as they
            // were.
            if (m_next_wall != null) m_next_wall.m_prev_wall = m_prev_wall;
            if (m_prev_wall != null) m_prev_wall.m_next_wall = m_next_wall;
        }

        public void LinkTo(GameObjectWall wall, float rest_len)
        {
            // Appends this link after wall; the rest length is stored on wall, since wall owns the
            // segment that ends at this link.
            wall.m_next_wall = this;
            m_prev_wall = wall;
            wall.m_rest_length = rest_len;
        }

        public override void AddCollisions(CollisionSystem col_system)
        {
            col_system.AddCapsule(this, Pos1.cur, Pos2.cur, m_radius,
                CollisionSystem.Type.Walls,
                CollisionSystem.Type.Bullets | CollisionSystem.Type.Enemies);
        }

        public override void OnCollision(GameObject oth_object, Vector2 normal, float depth)
        {
            if (oth_object is GameObjectBullet)
            {
                GameObjectBullet bullet = (GameObjectBullet)oth_object;
                float force_frac = 1.0f;

                if (bullet.Type == GameObjectBullet.BulletType.Bomb)
                    force_frac = 0.01f;

                // A plasma hit 4 deep moves the point 4 along the normal; a bomb hit of the same
                // depth moves it 0.04.
                Pos1.cur += normal * (depth * force_frac);

                if (bullet.Type != GameObjectBullet.BulletType.Bomb)
                {
                    GameMain.s_audio.Play("Wall_Hit");
                }
            }
            else if (oth_object is GameObjectPlayer)
            {
                Pos1.cur += normal * (depth * 1.0f);
            }
            else if (oth_object is GameObjectWanderer)
            {
                Pos1.cur += normal * (depth * 0.5f);
            }
         }

        public override bool Update(float delta_t)
        {
            Pos1.Integrate(0.98f);

            if (m_next_wall != null)
                VerletConstraints.SoftDistanceConstraint(ref Pos1.cur, ref Pos2.cur, m_rest_length, 0.9f);

            if (ChainedToObject != null)
            {
                // Pinning overrides the constraint result applied just above.
                Pos1.cur = ChainedToObject.Pos;

                if (ChainedToObject is GameObjectEnemy && (!((GameObjectEnemy)ChainedToObject).IsAlive))
                {
                    // did our enemy respawn?..
                    GameObjectWall it = this;
                    // Walks back to the first link, then sets the dead flag on every link to the
                    // end, so the whole chain dies. This skips KillWall, and each link splashes
                    // and is freed during its own Update.
                    while(it.m_prev_wall != null)
                        it = it.m_prev_wall;

                    while (it != null)
                    {
                        it.m_is_wall_dead = true;
                        it = it.m_next_wall;
                    }
                }
            }

            if (m_is_wall_dead)
            {
                Services.particles.Splash(Pos1.cur, 15, 0.2f, 1.2f, m_color);
            }

            // False tells the pool to free this link.
            return !m_is_wall_dead;
        }

        public override void Render(GameRenderOutput output)
        {
            output.Line(Pos1.cur, Pos2.cur, m_radius, m_color, false);
        }
    }
}
