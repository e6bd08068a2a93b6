/*
 * Loads the shipped maps, the editor's template map and toolkit, and the string tables through the
 * game's own loaders. It checks the contents that screens and game modes depend on. CaveData is
 * read straight from Maps/ without starting a level. The string test drives the real LocaleScreen
 * to switch to Spanish, then restores English and saves settings, because all these tests share
 * CaveInGame's static state through the Game collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace CaveIn.Tests
{
    /// <summary>The shipped data files, read by the game's own parsers.</summary>
    [Collection("Game")]
    public class DataFilesTests
    {
        readonly GameFixture fixture;

        public DataFilesTests(GameFixture fixture)
        {
            this.fixture = fixture;
            // Loaded in the constructor so every test finds text in CaveInGame.StringTable.
            CaveInGame.GameData.LoadStrings();
        }

        static CaveData Load(string name)
        {
            CaveData cave = new CaveData();
            // The relative path resolves against the working folder, since the storage title
            // location is the empty string.
            cave.Load("Maps/" + name, false);
            return cave;
        }

        static int Count(CaveData cave, EntityType type)
        {
            return cave.EntityDesc.Count(e => e.type == type);
        }

        [Fact]
        public void MapsHoldWhatTheirJobsNeed()
        {
            List<string> titles = new List<string>();
            // Story: every level the level select offers has its own title, the player, a miner to rescue and an
            // exit to the next level; the campaign ends after level 80.
            for (int level = 1; level <= 80; level++)
            {
                CaveData cave = Load(string.Format("Map{0:D3}.txt", level));
                Assert.NotEqual("", cave.CaveTitle);
                // The player is the miner with iParam1 0 and iParam4 -1, and the rescued one is a
                // miner with iParam2 10.
                Assert.Contains(cave.EntityDesc, e => e.type == EntityType.Miner && e.iParam1 == 0 && e.iParam4 == -1);
                Assert.Contains(cave.EntityDesc, e => e.type == EntityType.Miner && e.iParam2 == 10);
                // Single also fails when a map has no exit or more than one; the exit's iParam3
                // must be -1.
                Assert.Equal(-1, cave.EntityDesc.Single(e => e.type == EntityType.Trigger_ExitLevel).iParam3);
                // Titles are collected across the loop, so a title already seen on an earlier
                // level fails here.
                Assert.DoesNotContain(cave.CaveTitle, titles);
                titles.Add(cave.CaveTitle);
            }
            // Map081 loads with a width of 0, and Map997 has no exit trigger.
            Assert.Equal(0, Load("Map081.txt").CaveSizeX);
            Assert.Equal(0, Count(Load("Map997.txt"), EntityType.Trigger_ExitLevel));

            for (int level = 985; level <= 995; level++)
            {
                CaveData arena = Load(string.Format("Map{0:D3}.txt", level));
                // Each arena holds exactly two battle triggers, with iParam4 0 then 1, and two
                // miners, with iParam1 0 then 1. Equal compares the sequences, so file order
                // matters too.
                Assert.Equal(new[] { 0, 1 }, arena.EntityDesc.Where(e => e.type == EntityType.Trigger_Battle).Select(e => e.iParam4));
                Assert.Equal(new[] { 0, 1 }, arena.EntityDesc.Where(e => e.type == EntityType.Miner).Select(e => e.iParam1));
            }
            CaveData survival = Load("Map998.txt");
            Assert.Equal(1, Count(survival, EntityType.Trigger_Survival));
            Assert.Equal(new[] { 0, 1 }, survival.EntityDesc.Where(e => e.type == EntityType.Miner).Select(e => e.iParam1));

            // The scenes put their miner on tile (6,4) and their camera over tile (6,6).
            foreach (string scene in new[] { "GameOver.txt", "TopScore.txt", "BattleResults.txt" })
                Assert.True(Load(scene).CaveSizeX > 6 && Load(scene).CaveSizeZ > 6);
        }

        [Fact]
        public void EditorReadsItsTemplateMapAndToolkit()
        {
            // The template map must be 5 to 20 tiles wide and carry no entity descriptions.
            CaveData template = EditMapScreen.LoadCaveData(99, 5, false);
            Assert.InRange(template.CaveSizeX, 5, 20);
            Assert.Empty(template.EntityDesc);

            EntityTemplates templates = new EditMapScreen(fixture.Game, 0, 0, template).LoadTemplates();
            // 21 templates in all, with Rock templates whose iParam4 values run 0 to 7 in order.
            // Each tooltip index must name non-empty text.
            Assert.Equal(21, templates.TemplateList.Count);
            Assert.Equal(CaveTiles.Wall, templates.TemplateList.Single(t => t.name == "Wall").tile);
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7 },
                         templates.TemplateList.Where(t => t.desc.type == EntityType.Rock).Select(t => t.desc.iParam4));
            Assert.All(templates.TemplateList, t => Assert.NotEqual("", CaveInGame.StringTable[t.tooltip]));
        }

        [Fact]
        public void ScreensFindTheirTextsAndSpanishReplacesThem()
        {
            // String indexes the screens read by number; each Range(start, count) adds count
            // consecutive indexes, e.g. Range(28, 36) gives 28 to 63.
            int[] direct = new[] { 0, 68, 69, 73, 74, 75, 87, 152, 166 }
                .Concat(Enumerable.Range(4, 9)).Concat(Enumerable.Range(18, 9)).Concat(Enumerable.Range(28, 36))
                .Concat(Enumerable.Range(78, 6)).Concat(Enumerable.Range(89, 9)).Concat(Enumerable.Range(139, 11))
                .Concat(Enumerable.Range(156, 8)).ToArray();
            // Adds every value of the named index enums and the two menu constants; any of these
            // mapping to empty text fails.
            int[] named = new[] { typeof(Strings), typeof(GameStrings), typeof(LS), typeof(StringIndex), typeof(StringTableIndex) }
                .SelectMany(t => Enum.GetValues(t).Cast<int>()).Concat(new[] { StringTable.MENU_BACK, StringTable.MENU_OK }).ToArray();
            Assert.All(direct.Concat(named), i => Assert.NotEqual("", CaveInGame.StringTable[i]));
            // At least one entry in 199..208 and one in 209..248 must read as five asterisks.
            Assert.Contains(Enumerable.Range(199, 10), i => CaveInGame.StringTable[i] == "*****");
            Assert.Contains(Enumerable.Range(209, 40), i => CaveInGame.StringTable[i] == "*****");
            Assert.Equal("Yes", CaveInGame.StringTable[18]);

            // Options > Language: Down to ESPAÑOL, then Select, on player one's keys.
            Screen.SetActivePlayerIndex(PlayerIndex.One);
            Screen screen = new LocaleScreen(fixture.Game, false);
            screen.OnEnterScreen(null);
            screen = Drive.Step(fixture.Game, screen, 0.1f, Keys.S);
            // The empty step between S and V releases S before V is held.
            screen = Drive.Step(fixture.Game, screen, 0.1f);
            screen = Drive.Step(fixture.Game, screen, 0.1f, Keys.V);
            Assert.IsType<GameOptionsScreen>(screen);
            // Index 18 reads Yes in English and Sí after the switch, which shows the locale screen
            // reloaded the table.
            Assert.Equal("Sí", CaveInGame.StringTable[18]);

            // English is restored, saved and reloaded by hand, and the pause the options screens
            // leave is cleared, so later tests in the shared game start from English and unpaused.
            CaveInGame.Settings.Locale = StringTable.eLocale.English;
            fixture.Game.SaveSettings();
            CaveInGame.StringTable.LoadStrings(CaveInGame.Settings.MediaPath + "Locale\\", CaveInGame.Settings.Locale);
            CaveInGame.GameData.Paused = false;
        }
    }
}
