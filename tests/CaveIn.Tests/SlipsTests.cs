using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;

namespace CaveIn.Tests
{
    [Collection("Game")]
    public class SlipsTests
    {
        readonly GameFixture fixture;

        public SlipsTests(GameFixture fixture) { this.fixture = fixture; }

        // An instance of a toolkit template as the editor places it.
        static TemplateInstance Placed(EntityTemplates templates, int template, int x, int z)
        {
            EntityDesc desc = templates.TemplateList[template].desc;
            return new TemplateInstance(templates.TemplateList[template].hash, x, z, template, desc.param1, desc.param2, desc.param3, desc.param4);
        }

        // The text of the message a screen shows.
        static string Message(Screen screen)
        {
            object overlay = typeof(Screen).GetField("overlay", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen);
            return (string)typeof(MessageOverlay).GetField("m_message", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(overlay);
        }

        // A custom map saved by the editor in an earlier run: a Player and an Exit placed.
        const string CustomMap = @"[HEADER]
326 326 327 Music_Puzzle
[MAP]
5 5 ff8b6f4e
""XXXXX""
""X   X""
""X   X""
""X   X""
""XXXXX""
[ENTITY]
0
[STRINGS]
0
"" ""
[TEMPLATES]
VERSION 1
13  -1901885695  1  1  0  0  -1  -1
15  2174270  3  3  -1  1  -1  0
";

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void PlayerTexturesLoadForEitherCharacter(int character)
        {
            CaveInGame.GameData.SurvivalGame(character);
            foreach (CaveInTexture texture in new[] { CaveInTexture.Player1, CaveInTexture.Player2, CaveInTexture.Player1Anim,
                                                      CaveInTexture.Player2Anim, CaveInTexture.Player1Big, CaveInTexture.Player2Big })
                Assert.NotNull(CaveInTextureSet.LoadTexture(texture));
            Assert.Equal(CaveInTextureSet.GetTexture(character == 0 ? CaveInTexture.PlayerRed : CaveInTexture.PlayerBlue),
                         CaveInTextureSet.GetTexture(CaveInTexture.Player1));
        }

        [Fact]
        public void CustomMapFromAnEarlierRunFindsItsTemplates()
        {
            string file = Path.Combine(Path.GetTempPath(), "CaveInTests-Map5001.txt");
            File.WriteAllText(file, CustomMap);
            CaveData cave = new CaveData();
            cave.Load("", file, false);
            EntityTemplates templates = new EntityTemplates();
            templates.Load("Content/Maps/EntityTemplates.txt");

            Assert.Equal(2, cave.TemplateInstances.Count);
            foreach (TemplateInstance instance in cave.TemplateInstances)
                Assert.Equal(templates.TemplateList[instance.Template].hash, instance.TemplateHash);
        }

        [Fact]
        public void EditorSavesKeepTheCaveColourAndANewCaveIsBrown()
        {
            // The editor's copy of its template map (world 9, level 10), saved twice from the editor.
            EditMapScreen.SaveCaveData(EditMapScreen.LoadCaveData(99, 5, false), 9, 9);
            for (int i = 0; i < 2; i++)
            {
                EditMapScreen editor = new EditMapScreen(fixture.Game, 9, 9, EditMapScreen.LoadCaveData(9, 9, true));
                editor.OnEnterScreen(null);
                editor.OnClickSave(null);
            }
            Assert.Equal(new Color(0x8b, 0x6f, 0x4e), EditMapScreen.LoadCaveData(9, 9, true).CaveColorInt);

            CaveData cave = new CaveData();
            cave.New();
            Assert.Equal(Color.Brown, cave.CaveColorInt);
        }

        [Fact]
        public void EditorSaveReadsBackAsPlacedOnASwedishSystem()
        {
            // The custom map above in world 9, level 8's slot, its colour half see-through; a wall placed first
            // (a template with no entity), the exit's first param set to 2.5; saved where numbers read "2,5" and "−1".
            string maps = Path.Combine(CaveInGame.StorageContainer.Path, "Maps");
            Directory.CreateDirectory(maps);
            File.WriteAllText(Path.Combine(maps, "Map5099.txt"), CustomMap.Replace("ff8b6f4e", "808b6f4e"));
            CaveData cave = EditMapScreen.LoadCaveData(9, 8, true);
            EditMapScreen editor = new EditMapScreen(fixture.Game, 9, 8, cave);
            editor.OnEnterScreen(null);
            cave.TemplateInstances.Insert(0, Placed(editor.LoadTemplates(), 1, 2, 2));
            cave.TemplateInstances[2].P1 = 2.5;
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("sv-SE");
            try { editor.OnClickSave(null); }
            finally { CultureInfo.CurrentCulture = culture; }

            CaveData saved = EditMapScreen.LoadCaveData(9, 8, true);
            Assert.Equal(new[] { EntityType.Unknown, EntityType.Miner, EntityType.Trigger_ExitLevel }, saved.EntityDesc.Select(e => e.type));
            Assert.Equal(new[] { 2, 1, 3 }, saved.EntityDesc.Select(e => e.x));
            Assert.Equal(2.5, saved.EntityDesc[2].param1);
            Assert.Equal(new[] { -1901885695, 2.5 }, new[] { saved.TemplateInstances[1].TemplateHash, saved.TemplateInstances[2].P1 });
            Assert.Equal(0x80, (int)System.Math.Round(saved.CaveColor.W * 255));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void EditorResizeKeepsTheTilesItsInstancesStamp(bool width)
        {
            // In the editor's template room: a pit, and a steam vent with a rock on it; then the room grows.
            CaveData cave = EditMapScreen.LoadCaveData(99, 5, false);
            EditMapScreen editor = new EditMapScreen(fixture.Game, 9, 7, cave);
            editor.OnEnterScreen(null);
            EntityTemplates templates = editor.LoadTemplates();
            cave.TemplateInstances.Add(Placed(templates, 2, 2, 2));
            cave.TemplateInstances.Add(Placed(templates, 4, 3, 2));
            cave.TemplateInstances.Add(Placed(templates, 5, 3, 2));
            if (width)
                editor.OnClickIncreaseWidth(null);
            else
                editor.OnClickIncreaseHeight(null);
            Assert.Equal(CaveTiles.Pit, cave.GetTile(2, 2).flags & CaveTiles.TypeMask);
            Assert.Equal(CaveTiles.Flag_Steam, cave.GetTile(3, 2).flags & CaveTiles.Flag_Steam);
        }

        [Fact]
        public void EditorSaveThatFailsSaysSo()
        {
            // A folder stands where world 9, level 7's map goes, so the file can't be written; then it can.
            string folder = Path.Combine(CaveInGame.StorageContainer.Path, "Maps", "Map5098.txt");
            Directory.CreateDirectory(folder);
            EditMapScreen editor = new EditMapScreen(fixture.Game, 9, 7, EditMapScreen.LoadCaveData(99, 5, false));
            editor.OnEnterScreen(null);
            editor.OnClickSave(null);
            Directory.Delete(folder);
            Assert.Equal(CaveInGame.StringTable[78], Message(editor));
            editor.OnClickSave(null);
            Assert.Equal(CaveInGame.StringTable[152], Message(editor));
        }

        [Fact]
        public void EditorListDrawsABattleCaveWhoseMinerTakesTheOtherPlayer()
        {
            // Battle arena Map985 (its Q: a miner that takes the other player, -2) copied to world 7's first slot.
            EditMapScreen.SaveCaveData(EditMapScreen.LoadCaveData(98, 4, false), 7, 0);
            EditorScreen screen = new EditorScreen(fixture.Game);
            screen.OnEnterScreen(null);
            screen.SetWorld(7);
            screen.Render();
        }
    }
}
