// Stand-in for XNA's GamerServices (the Xbox LIVE sign-in service), which MonoGame does not have.
// The component is added by GameMain and does nothing.
namespace Microsoft.Xna.Framework.GamerServices {
    public class GamerServicesComponent : GameComponent {

        public GamerServicesComponent( Game game ) : base( game ) {
        }

    }
}
