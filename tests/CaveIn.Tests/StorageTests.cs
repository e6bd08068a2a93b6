using System.IO;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace CaveIn.Tests
{
    /// <summary>Settings and high scores kept in the storage container, as the boot and the menus keep them.</summary>
    [Collection("Game")]
    public class StorageTests
    {
        readonly CaveInGame game;

        public StorageTests(GameFixture fixture)
        {
            game = fixture.Game;
        }

        static string StoragePath(string file)
        {
            return Path.Combine(CaveInGame.StorageContainer.Path, file);
        }

        [Fact]
        public void SettingsAreWrittenWithDefaultsKeptAndBrokenFilesGiveDefaults()
        {
            File.Delete(StoragePath(CaveInGame.SettingsFiles));
            game.LoadSettings();
            Assert.True(File.Exists(StoragePath(CaveInGame.SettingsFiles)));
            Assert.Equal(Keys.V, CaveInGame.Settings.Player1A);

            CaveInGame.Settings.SFXVolume = 0.3f;
            CaveInGame.Settings.Player1A = Keys.J;
            game.SaveSettings();
            game.LoadSettings();
            Assert.Equal(0.3f, CaveInGame.Settings.SFXVolume);
            Assert.Equal(0.3f, Sound.SFXVolume);
            Assert.Equal(Keys.J, CaveInGame.Settings.Player1A);

            File.WriteAllText(StoragePath(CaveInGame.SettingsFiles), "<Settings><SFXVolume>");
            game.LoadSettings();
            Assert.Equal(1.0f, CaveInGame.Settings.SFXVolume);
            Assert.Equal(Keys.V, CaveInGame.Settings.Player1A);
            // Load leaves the broken file open, so a new one takes its place.
            File.Delete(StoragePath(CaveInGame.SettingsFiles));
            game.SaveSettings();
        }

        [Fact]
        public void HighScoresAreWrittenWithDefaultsKeptAndResetWithoutNineRows()
        {
            File.Delete(StoragePath("highscoretable.xml"));
            game.LoadHighScoreTable();
            Assert.True(File.Exists(StoragePath("highscoretable.xml")));
            Assert.Equal(9, CaveInGame.HighScoreTable.HighScoreList.Count);
            Assert.Equal("Digger", CaveInGame.HighScoreTable.HighScoreList[0].PlayerName);

            Assert.Equal(1, CaveInGame.HighScoreTable.AddScoreEntry("Tester", 0, 47000, 100));
            game.SaveHighScoreTable();
            game.LoadHighScoreTable();
            Assert.Equal("Tester", CaveInGame.HighScoreTable.HighScoreList[1].PlayerName);

            // A table that lost rows is rebuilt from the defaults before a score goes in.
            new HighScoreTable().Save("highscoretable.xml");
            game.LoadHighScoreTable();
            Assert.Equal(0, CaveInGame.HighScoreTable.AddScoreEntry("Tester", 0, 60000, 100));
            Assert.Equal(9, CaveInGame.HighScoreTable.HighScoreList.Count);
            Assert.Equal("Digger", CaveInGame.HighScoreTable.HighScoreList[1].PlayerName);

            File.WriteAllText(StoragePath("highscoretable.xml"), "<HighScoreTable><HighScoreList>");
            game.LoadHighScoreTable();
            Assert.Equal("Digger", CaveInGame.HighScoreTable.HighScoreList[0].PlayerName);
            File.Delete(StoragePath("highscoretable.xml"));
            game.SaveHighScoreTable();
        }
    }
}
