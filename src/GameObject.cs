/*
 * Abstract base for every in-game object. Init places it, Update advances it and returns whether
 * it stays live, AddCollisions registers its shapes, OnCollision reacts to contacts and Render
 * draws it; Services gives shared access.
 */
using Microsoft.Xna.Framework;

namespace Argon {
    public abstract class GameObject {

        #region Vars and Init

        public GameServices Services;

        #endregion

        #region Methods

        public abstract Vector2 Pos { get; set; }

        public abstract void Init( Vector2 pos, Vector2 dir );

        public virtual void Deinit() {
        }

        public abstract bool Update( float delta_t );

        public virtual void AddCollisions( CollisionSystem col_system ) {
        }

        public virtual void OnCollision( GameObject oth_object, Vector2 normal, float depth ) {
        }

        public abstract void Render( GameRenderOutput output );

        #endregion

    }

}
