/*
 * Holds two on/off flags, for music and for sound, that both start enabled. They are exposed as
 * plain read/write properties with no side effects.
 */
using Microsoft.Xna.Framework;

namespace CaveIn
{
    class OptionsData
    {
        private bool m_bMusic = true;
        private bool m_bSound = true;

        public bool MusicEnabled
        {
            get
            {
                return m_bMusic;
            }
            set
            {
                m_bMusic = value;
            }
        }

        public bool SoundEnabled
        {
            get
            {
                return m_bSound;
            }
            set
            {
                m_bSound = value;
            }
        }
    }
}
