/*
 * Static wrapper over the XNA Cross-Platform Audio engine. Initialize loads the engine settings, a
 * sound-effect wave bank, a music wave bank and a sound bank from the media path, after which cues
 * are played by name. Volumes for the Default and Music categories are stored as clamped values
 * and pushed to the engine whenever it exists. Update must be called regularly for the engine to
 * process cues, and Shutdown disposes the banks before the engine.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace CaveIn
{
    public static class Sound
    {
        private static float m_fMusicVolume = 0.0f;
        private static float m_fSFXVolume = 0.0f;
    
        // Global audio stuff.
        private static AudioEngine engine = null;
        private static WaveBank wavebank = null;
        private static WaveBank musicWaveBank = null;
        private static SoundBank soundbank = null;

        public static float SFXVolume
        {
            get
            {
                return m_fSFXVolume;
            }
            set
            {
                // Clamped to 0..1, so 1.5 becomes 1 and -0.2 becomes 0; before Initialize only the
                // stored value changes.
                m_fSFXVolume = Math.Max(0.0f, Math.Min(1.0f, value));
                if (engine != null)
                {
                    AudioCategory category = engine.GetCategory("Default");
                    category.SetVolume(m_fSFXVolume);
                }
            }
        }

        public static float MusicVolume
        {
            get
            {
                return m_fMusicVolume;
            }
            set
            {
                m_fMusicVolume = Math.Max(0.0f, Math.Min(1.0f, value));
                if (engine != null)
                {
                    AudioCategory category = engine.GetCategory("Music");
                    category.SetVolume(m_fMusicVolume);
                }
            }
        }
    
        /// <summary>
        /// Returns the cue so the caller can later pass it to Stop.
        /// </summary>
        public static Cue Play(string sound)
        {
            Cue cue = soundbank.GetCue(sound);
            cue.Play();
            return cue;
        }

        public static void PlayCue(string sound)
        {
            soundbank.PlayCue(sound);
        }

        public static void StopAllSfx()
        {
            AudioCategory category = engine.GetCategory("Default");
            category.Stop(AudioStopOptions.Immediate);
        }

        public static void Update()
        {
            engine.Update();
        }

        public static void Stop(Cue cue)
        {
            cue.Stop(AudioStopOptions.Immediate);
        }

        public static void Initialize()
        {
            engine      = new AudioEngine(CaveInGame.Settings.MediaPath + @"audio\\" + @"CaveIn.xgs");
            wavebank    = new WaveBank(engine, CaveInGame.Settings.MediaPath + @"audio\\" + @"CaveIn.xwb");
            // The offset and packet-size arguments open the music bank as a streaming wave bank
            // instead of loading it fully into memory.
            musicWaveBank   = new WaveBank(engine, CaveInGame.Settings.MediaPath + @"audio\\" + @"Music.xwb", 0, 4);
            soundbank   = new SoundBank(engine, CaveInGame.Settings.MediaPath + @"audio\\" + @"CaveIn.xsb");

            // Reassigning each volume to itself pushes values set before the engine existed into
            // its categories.
            SFXVolume = SFXVolume;
            MusicVolume = MusicVolume;
        }

        public static void Shutdown()
        {
            soundbank.Dispose();
            wavebank.Dispose();
            musicWaveBank.Dispose();
            engine.Dispose();
        }
    }
}
