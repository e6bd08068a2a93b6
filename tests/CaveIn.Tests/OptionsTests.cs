/*
 * Checks that stepping the sound effect and music volumes on the options screen changes Sound's
 * values, the volumes the XACT categories really play at, and the settings file written when the
 * screen is left. Reflection reads Sound's private audio engine and each category's volume array,
 * which are not exposed. Both volumes start at 1.0 so each step lands on a known value, and the
 * finally block restores the volumes, rewrites the settings file and puts the pause flag back for
 * later tests on the shared game.
 */
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace CaveIn.Tests
{
    [Collection("Game")]
    public class OptionsTests
    {
        readonly Game game;

        public OptionsTests(GameFixture fixture)
        {
            game = fixture.Game;
            Screen.SetActivePlayerIndex(PlayerIndex.One);
        }

        // The volume the XACT category plays at (MonoGame keeps it in the category's _volume).
        static float CategoryVolume(string name)
        {
            // The engine is a private static field of Sound, hence the null target for GetValue.
            AudioEngine engine = (AudioEngine)typeof(Sound).GetField("engine", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            object category = engine.GetCategory(name);
            // Element 0 of the category's volume array is taken as the level it plays at.
            return ((float[])category.GetType().GetField("_volume", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(category))[0];
        }

        [Fact]
        public void VolumeChangesReachTheSoundCategoriesAndSettingsFile()
        {
            // The pause flag is saved here and restored in finally, since the shared game keeps it
            // for the next test.
            bool paused = CaveInGame.GameData.Paused;
            float sfx = Sound.SFXVolume, music = Sound.MusicVolume;
            // Starting both volumes at 1.0 makes one A press give 0.9 and two give 0.8, the values
            // asserted below.
            Sound.SFXVolume = CaveInGame.Settings.SFXVolume = 1.0f;
            Sound.MusicVolume = CaveInGame.Settings.MusicVolume = 1.0f;
            try
            {
                Screen screen = new GameOptionsScreen(game);
                screen.OnEnterScreen(null);
                screen = Drive.Press(game, screen, Keys.A);                                    // sound effects down
                screen = Drive.Press(game, Drive.Press(game, Drive.Press(game, screen, Keys.S), Keys.A), Keys.A);      // music down twice
                Assert.Equal(0.9f, Sound.SFXVolume, 3);
                Assert.Equal(0.8f, Sound.MusicVolume, 3);
                Assert.Equal(0.9f, CategoryVolume("Default"), 3);
                Assert.Equal(0.8f, CategoryVolume("Music"), 3);

                screen = Drive.Press(game, screen, Keys.G);                                    // back saves
                Assert.IsType<HelpOptionsScreen>(screen);
                Assert.True(System.IO.File.Exists(System.IO.Path.Combine(CaveInGame.StorageContainer.Path, CaveInGame.SettingsFile)));
                // Loading the saved file into a fresh Settings shows the new volumes reached disk,
                // not only the in-memory settings.
                Settings saved = Settings.Load(CaveInGame.SettingsFile);
                Assert.Equal(0.9f, saved.SFXVolume, 3);
                Assert.Equal(0.8f, saved.MusicVolume, 3);
            }
            finally
            {
                Sound.SFXVolume = CaveInGame.Settings.SFXVolume = sfx;
                Sound.MusicVolume = CaveInGame.Settings.MusicVolume = music;
                ((CaveInGame)game).SaveSettings();
                CaveInGame.GameData.Paused = paused;
            }
        }
    }
}
