/*
 * Recycles game objects of one type through a free stack and an active list, so objects are reused
 * instead of allocated again. New takes a free object or builds one, runs Init, and adds it to the
 * active list. UpdateAll moves any object whose Update returns false back to the free stack. The
 * non-generic interface lets callers drive collisions, updates and rendering over pools of
 * different types. Because objects are reused, Init must reset all per-instance state.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Argon
{
    /// <summary>
    /// What GameServices calls on every pool, whatever its object type.
    /// </summary>
    public interface GameObjectPool
    {
        void AddAllCollisions(CollisionSystem col_system);
        void UpdateAll(float delta_t);
        void RenderAll(GameRenderOutput output);
    }

    public class GameObjectPool<Obj> : GameObjectPool where Obj : GameObject, new()
    {
        GameServices m_services;

        Stack<Obj> m_free_pool = new Stack<Obj>();
        List<Obj> m_active_pool = new List<Obj>();

        public int ActiveCount { get { return m_active_pool.Count; } }

        public GameObjectPool(GameServices services)
        {
            m_services = services;
        }

        public Obj New(Vector2 pos)
        {
            // Without a direction, a random one is used.
            return New(pos, MathUtil.RandDir());
        }

        public Obj New(Vector2 pos, Vector2 dir)
        {
            Obj obj;
            if (m_free_pool.Count > 0)
                obj = m_free_pool.Pop();
            else
                obj = new Obj();

            // Services is set before Init, so code run from Init can reach it.
            obj.Services = m_services;
            obj.Init(pos, dir);
            m_active_pool.Add(obj);
            return obj;
        }

        public void Free(Obj obj)
        {
            // Remove returns false for an object that is not active, so freeing the same object
            // twice does not push it onto the free stack twice.
            if (m_active_pool.Remove(obj))
                m_free_pool.Push(obj);
        }

        public void AddAllCollisions(CollisionSystem col_system)
        {
            for (int i = 0; i < m_active_pool.Count; i++)
            {
                Obj obj = m_active_pool[i];
                obj.AddCollisions(col_system);
            }
        }

        public void UpdateAll(float delta_t)
        {
            int i = 0;
            // The index advances only when the object stays; after a removal the next object
            // slides into slot i.
            while (i < m_active_pool.Count)
            {
                Obj obj = m_active_pool[i];
                if (obj.Update(delta_t))
                {
                    i++;
                }
                else
                {
                    m_free_pool.Push(obj);
                    m_active_pool.RemoveAt(i);
                }
            }
        }

        public void RenderAll(GameRenderOutput output)
        {
            for (int i = 0; i < m_active_pool.Count; i++)
            {
                Obj obj = m_active_pool[i];
                obj.Render(output);
            }
        }
    }
}
