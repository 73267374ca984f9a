using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Argon {
    /// <summary>
    /// Sound cues by name and two looping music tracks, loaded from Content/NAME.wav. Play is
    /// called from the state thread as well as the main one.
    /// </summary>
    public class GameAudio {

        private static readonly string[] CueNames = new string[] {
            "Menu_Move", "Menu_Select", "Enemy_Hit", "Enemy_Die_1", "Enemy_Die_2", "Enemy_Die_3",
            "Enemy_Die_4", "Enemy_Die_5", "Wall_Hit", "Player_Die",
        };

        private Dictionary<string, SoundEffect> m_cues = new Dictionary<string, SoundEffect>();

        internal SoundEffectInstance m_menu_music;

        internal SoundEffectInstance m_game_music;

        public GameAudio() {
            foreach (string name in CueNames) {
                m_cues.Add( name, Load( name ) );
            }
            m_menu_music = Load( "Music_Menu" ).CreateInstance();
            m_menu_music.IsLooped = true;
            m_game_music = Load( "Music_Game" ).CreateInstance();
            m_game_music.IsLooped = true;
        }

        private static SoundEffect Load( string name ) {
            using (Stream stream = TitleContainer.OpenStream( "Content/" + name + ".wav" )) {
                return SoundEffect.FromStream( stream );
            }
        }

        /// <summary>
        /// MonoGame's sound needs no per-frame work, unlike XNA's audio engine.
        /// </summary>
        public void Update() {
        }

        /// <summary>
        /// Returns whether the cue started.
        /// </summary>
        public bool Play( string name ) {
            lock (m_cues) {
                return m_cues[name].Play();
            }
        }

        public void PlayMenuMusic() {
            PlayMusic( m_menu_music, m_game_music );
        }

        public void PlayGameMusic() {
            PlayMusic( m_game_music, m_menu_music );
        }

        /// <summary>
        /// Stops the other track; music that already plays goes on.
        /// </summary>
        private void PlayMusic( SoundEffectInstance music, SoundEffectInstance other ) {
            lock (m_cues) {
                other.Stop();
                if (music.State != SoundState.Playing) {
                    music.Play();
                }
            }
        }

    }
}
