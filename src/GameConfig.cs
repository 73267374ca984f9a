/*
 * Holds the game's name, which Highscore uses to name the folder where the score file is saved.
 */
namespace Argon {
    public static class GameConfig {

        public const string GameName = "Argon";

    }
}
