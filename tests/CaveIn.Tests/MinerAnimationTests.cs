/*
 * Plays a survival game through the real screens to check that the miner's animation clip follows
 * its behaviour: idle once it takes input, walk while D is held, and kick from a V press until the
 * kick behaviour hands back to user input. Clip pulls clips from the Miner model's SkinningData so
 * each assert can compare clip objects by reference.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SkinnedModel;
using Xunit;

namespace CaveIn.Tests
{
    [Collection("Game")]
    public class MinerAnimationTests
    {
        readonly Game game;

        public MinerAnimationTests(GameFixture fixture)
        {
            game = fixture.Game;
            Screen.SetActivePlayerIndex(PlayerIndex.One);
        }

        static AnimationClip Clip(string name)
        {
            // The content manager hands back its cached model on a repeat load, so this clip is
            // the very object the animation player holds, which lets Assert.Same compare them.
            Model model = CaveInGame.ContentManager.Load<Model>(CaveInGame.Settings.MediaPath + "Models/Miner");
            return ((SkinningData)model.Tag).AnimationClips[name];
        }

        [Fact]
        public void WalkingPlaysWalkAndAKickPlaysToItsEnd()
        {
            Screen screen = new CharacterSelectScreen(game, -1);
            screen.OnEnterScreen(null);
            screen = Drive.Step(game, Drive.Step(game, screen, 0.05f, Keys.V), 0.05f);   // survival, red miner
            Assert.IsType<GameScreen>(screen);
            Miner miner = CaveInGame.GameData.EntityList.OfType<Miner>().Single();
            // Waits up to 120 frames (six seconds of game time) for the level's opening to hand
            // the miner to user input.
            for (int i = 0; i < 120 && !(miner.Behavior is Behavior_MinerUserInput); i++)
                screen = Drive.Step(game, screen, 0.05f);
            Assert.IsType<Behavior_MinerUserInput>(miner.Behavior);
            Assert.Same(Clip("Idle"), miner.AnimationPlayer.CurrentClip);

            screen = Drive.Step(game, Drive.Step(game, screen, 0.05f, Keys.D), 0.05f, Keys.D);
            Assert.Same(Clip("Walk"), miner.AnimationPlayer.CurrentClip);

            // A frame with no keys first, so V in the next frame counts as newly pressed.
            screen = Drive.Step(game, Drive.Step(game, screen, 0.05f), 0.05f, Keys.V);
            Assert.IsType<Behavior_MinerKick>(miner.Behavior);
            Assert.Same(Clip("Kick"), miner.AnimationPlayer.CurrentClip);
            int frames = 0;
            // Counts frames until the behaviour leaves kick, stopping at 40 so a kick that never
            // ends fails the range check.
            for (; frames < 40 && miner.Behavior is Behavior_MinerKick; frames++)
                screen = Drive.Step(game, screen, 0.05f);
            Assert.InRange(frames, 2, 39);   // the clip's half second at 2.5 times speed
            Assert.IsType<Behavior_MinerUserInput>(miner.Behavior);
        }
    }
}
