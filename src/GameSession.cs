/*
 * Tracks score, multiplier, lives and energy for one play, and raises the high score whenever the
 * score passes it.
 */
namespace Argon
{
    public class GameSession
    {
        public const float MaxEnergy = 100.0f;
        public const float MaxWeaponEnergy = 4.0f;

        /// <summary>
        /// Kept as a double so fractional points from the multiplier add up; Score truncates it.
        /// </summary>
        double m_score;

        public int Score { get { return (int) m_score; } }

        public int highscore;

        public float multiplier;

        public int lives;
        public float energy;

        public GameSession()
        {
            multiplier = 1.0f;
            lives = 3;
            
            highscore = GameMain.s_highscore.Score;
        }

        public void AddScore(int score)
        {
            m_score += score * multiplier;

            int new_score = Score;
            if (new_score > highscore)
            {
                highscore = new_score;
            }
        }

        public void CollectToken()
        {
            // The gain shrinks as the multiplier grows: at 1.0 a token adds 0.005, at 5.0 it adds
            // 0.001, and the total is capped at 10.
            float amount = 1.0f / (multiplier * 200.0f);
            multiplier += amount;
            if (multiplier > 10.0f)
                multiplier = 10.0f;
        }
    }
}
