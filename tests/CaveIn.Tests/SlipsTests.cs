using System.IO;
using Microsoft.Xna.Framework;
using Xunit;

namespace CaveIn.Tests
{
    [Collection("Game")]
    public class SlipsTests
    {
        readonly GameFixture fixture;

        public SlipsTests(GameFixture fixture) { this.fixture = fixture; }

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
    }
}
