using System;
using System.IO;

namespace Argon {
    /// <summary>
    /// The best score, kept in a file in the user's local data folder. Update reads it on its first
    /// call, which makes it ready, and writes each new Score from then on, both on the main thread.
    /// </summary>
    public class Highscore {

        private string m_path = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create ), GameConfig.GameName, "highscore.txt" );

        private volatile bool m_ready;

        private volatile int m_score;

        private int m_saved_score;

        public bool IsReady {
            get { return m_ready; }
        }

        public int Score {
            get { return m_score; }
            set { m_score = value; }
        }

        public void Update() {
            if (!m_ready) {
                int score = 0;
                if (File.Exists( m_path )) {
                    int.TryParse( File.ReadAllText( m_path ), out score );
                }
                m_saved_score = m_score = score;
                m_ready = true;
            }
            else if (m_score != m_saved_score) {
                m_saved_score = m_score;
                Directory.CreateDirectory( Path.GetDirectoryName( m_path ) );
                File.WriteAllText( m_path, m_saved_score.ToString() );
            }
        }

    }
}
