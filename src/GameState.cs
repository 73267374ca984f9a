namespace Argon {
    /// <summary>
    /// One screen of the game, run by GameStateRunner on its own thread; a state hands over to the
    /// next by throwing GameStateChangeException from Update.
    /// </summary>
    public interface GameState {

        void Update( GameStateInput input, GameRenderOutput output );

        void Deinit();

    }
}
