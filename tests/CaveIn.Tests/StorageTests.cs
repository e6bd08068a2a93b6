/*
 * Exercises loading and saving of the settings and high score files under the storage container
 * path, through the static state on CaveInGame. Deleted or truncated files must produce defaults,
 * and saved values must survive a reload. The last test drives the screens from character select
 * through a survival game to the top score screen, with Console.In supplying the typed name. Each
 * test ends by writing a valid file, so other tests in the "Game" collection start from good data.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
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
            // With the file gone, LoadSettings must fall back to defaults and write a new file,
            // and the default key for Player1A is V.
            File.Delete(StoragePath(CaveInGame.SettingsFile));
            game.LoadSettings();
            Assert.True(File.Exists(StoragePath(CaveInGame.SettingsFile)));
            Assert.Equal(Keys.V, CaveInGame.Settings.Player1A);

            CaveInGame.Settings.SFXVolume = 0.3f;
            CaveInGame.Settings.Player1A = Keys.J;
            game.SaveSettings();
            game.LoadSettings();
            Assert.Equal(0.3f, CaveInGame.Settings.SFXVolume);
            // Loading also pushes the stored volume into Sound.SFXVolume, not only into the
            // Settings object.
            Assert.Equal(0.3f, Sound.SFXVolume);
            Assert.Equal(Keys.J, CaveInGame.Settings.Player1A);

            // Truncated XML must leave defaults in place, volume 1.0 and key V, rather than throw
            // or keep the values set above.
            File.WriteAllText(StoragePath(CaveInGame.SettingsFile), "<Settings><SFXVolume>");
            game.LoadSettings();
            Assert.Equal(1.0f, CaveInGame.Settings.SFXVolume);
            Assert.Equal(Keys.V, CaveInGame.Settings.Player1A);
            // A good file takes the broken one's place for the other tests.
            File.Delete(StoragePath(CaveInGame.SettingsFile));
            game.SaveSettings();
        }

        [Fact]
        public void HighScoresAreWrittenWithDefaultsKeptAndResetWithoutNineRows()
        {
            // A missing table loads as nine default rows headed by "Digger".
            File.Delete(StoragePath("highscoretable.xml"));
            game.LoadHighScoreTable();
            Assert.True(File.Exists(StoragePath("highscoretable.xml")));
            Assert.Equal(9, CaveInGame.HighScoreTable.HighScoreList.Count);
            Assert.Equal("Digger", CaveInGame.HighScoreTable.HighScoreList[0].PlayerName);

            // AddScoreEntry returns the row index the score took, and 47000 lands at index 1 of
            // the default table.
            Assert.Equal(1, CaveInGame.HighScoreTable.AddScoreEntry("Tester", 0, 47000, 100));
            game.SaveHighScoreTable();
            game.LoadHighScoreTable();
            Assert.Equal("Tester", CaveInGame.HighScoreTable.HighScoreList[1].PlayerName);

            // A table that lost rows is rebuilt from the defaults before a score goes in.
            new HighScoreTable().Save("highscoretable.xml");
            game.LoadHighScoreTable();
            // On the rebuilt table 60000 takes row 0, the count stays at nine, and the old leader
            // "Digger" moves down to index 1.
            Assert.Equal(0, CaveInGame.HighScoreTable.AddScoreEntry("Tester", 0, 60000, 100));
            Assert.Equal(9, CaveInGame.HighScoreTable.HighScoreList.Count);
            Assert.Equal("Digger", CaveInGame.HighScoreTable.HighScoreList[1].PlayerName);

            // A truncated table file also loads as the defaults.
            File.WriteAllText(StoragePath("highscoretable.xml"), "<HighScoreTable><HighScoreList>");
            game.LoadHighScoreTable();
            Assert.Equal("Digger", CaveInGame.HighScoreTable.HighScoreList[0].PlayerName);
            File.Delete(StoragePath("highscoretable.xml"));
            // Deleting the file and then saving leaves the default table on disk for later tests.
            game.SaveHighScoreTable();
        }

        [Fact]
        public void RankedSurvivalScoreIsSavedUnderTheTypedName()
        {
            TextReader stdin = Console.In;
            // The name "Alice" is fed through Console.In as the typed input, and the finally block
            // restores the old reader.
            Console.SetIn(new StringReader("Alice\n"));
            Screen.SetActivePlayerIndex(PlayerIndex.One);
            try
            {
                Screen screen = new CharacterSelectScreen(game, -1);
                screen.OnEnterScreen(null);
                // V is the default Player1A key, so this press picks a character and starts the
                // game.
                screen = Drive.Press(game, screen, Keys.V);
                // The loop is capped at 100 steps of 0.05 seconds, so a game that never reaches
                // survival state fails the assertions instead of hanging.
                for (int i = 0; i < 100 && !(CaveInGame.GameData.GameState is GameState_Survival); i++)
                    screen = Drive.Step(game, screen, 0.05f);
                // 90000 points is enough to take the top row, and giving the miner the death
                // behavior ends the game so the top score screen appears.
                CaveInGame.GameData.GainPoints(90000);
                Miner player = CaveInGame.GameData.EntityList.OfType<Miner>().First();
                player.SetBehavior(new Behavior_MinerDeath(player));
                for (int i = 0; i < 200 && !(screen is TopScoreScreen); i++)
                    screen = Drive.Step(game, screen, 0.05f);
                Assert.IsType<TopScoreScreen>(screen);

                // The name arrives through the Guide's component, as in a frame of the game.
                GamerServicesComponent guide = game.Components.OfType<GamerServicesComponent>().Single();
                // The file is polled at most 100 times with a 20 ms sleep between polls, and
                // updating the Guide's component each time lets the pending name entry complete
                // and be saved.
                for (int i = 0; i < 100 && !File.ReadAllText(StoragePath("highscoretable.xml")).Contains("Alice"); i++)
                {
                    Thread.Sleep(20);
                    guide.Update(new GameTime());
                }
                game.LoadHighScoreTable();
                Assert.Equal("Alice", CaveInGame.HighScoreTable.HighScoreList[0].PlayerName);
            }
            finally
            {
                Console.SetIn(stdin);
                File.Delete(StoragePath("highscoretable.xml"));
                // Removing the file and reloading resets the in-memory table, so Alice's score
                // does not leak into other tests.
                game.LoadHighScoreTable();
            }
        }
    }
}
