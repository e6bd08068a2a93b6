/*
 * Plays the game's modes end to end through its real screens and states, then checks scoring,
 * lives and trial rules on GameData directly. Menus are driven with Drive.Press and Drive.Step on
 * player one's keys, and Wait steps 0.05 s frames until a time limit runs out or a condition
 * holds. SlotScreen signs in through PlayerStorageScreen, which the Guide stub completes at once.
 * Tests that lift trial mode or register events undo this in finally, because the fixture's game
 * and CaveInGame.GameData outlive each test.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace CaveIn.Tests
{
    /// <summary>The game's model as the screens and states drive it: the modes, then its rules.</summary>
    [Collection("Game")]
    public class GameDataTests
    {
        readonly CaveInGame game;

        public GameDataTests(GameFixture fixture)
        {
            game = fixture.Game;
            // Player one's keys drive the menus, as after pressing A on the title.
            Screen.SetActivePlayerIndex(PlayerIndex.One);
            // Set as well for the two-player tests, which read a second player index.
            Screen.SetActivePlayer2Index(PlayerIndex.Two);
        }

        static GameData Data { get { return CaveInGame.GameData; } }

        Screen Enter(Screen screen)
        {
            screen.OnEnterScreen(null);
            return screen;
        }

        Screen Wait(Screen screen, float seconds, Func<bool> until = null, params Keys[] held)
        {
            // The condition is checked before each frame, so a condition that is already true
            // stops the loop at once. Otherwise about seconds / 0.05 frames run, e.g. about 80 for
            // Wait(screen, 4). The same keys are held on every frame.
            for (float t = 0; t < seconds && (until == null || !until()); t += 0.05f)
                screen = Drive.Step(game, screen, 0.05f, held);
            return screen;
        }

        static Miner Player(int owner)
        {
            // Owner 0 or 1 picks that player's miner, using the same iParam4 below 2 filter as
            // BehaviorTests.
            return Data.EntityList.OfType<Miner>().First(m => m.OwnerID == owner && m.Desc.iParam4 < 2);
        }

        // Signs in and picks the player's storage as the story menu does; ends on the slots.
        Screen SlotScreen()
        {
            Screen screen = Enter(new PlayerStorageScreen(game));
            // The stub's sign-in and storage selector finish at once, so 20 frames are enough to
            // reach the slots; the assert fails otherwise.
            for (int i = 0; i < 20 && !(screen is GameSelectScreen); i++)
                screen = Drive.Step(game, screen, 0.05f);
            Assert.IsType<GameSelectScreen>(screen);
            return screen;
        }

        [Fact]
        public void SurvivalRunsRocksFallTimeAndScoreMove()
        {
            Data.Paused = true;   // as the options screens leave it
            // Starting from a paused game shows that choosing a character unpauses it, which the
            // next assert checks.
            Screen screen = Drive.Press(game, Enter(new CharacterSelectScreen(game, -1)), Keys.V);
            Assert.IsType<GameScreen>(screen);
            Assert.True(Data.IsSurvivalModeSinglePlayer() && !Data.Paused);
            Assert.Single(Data.EntityList.OfType<Miner>());   // the map's second player stays out

            screen = Wait(screen, 4);
            Assert.IsType<GameState_Survival>(Data.GameState);
            // Up to 6 s more for a rock to start falling; the wait ends as soon as one does.
            screen = Wait(screen, 6, () => Data.EntityList.Any(e => e.Behavior is Behavior_RockFalling));
            Assert.Contains(Data.EntityList, e => e.Behavior is Behavior_RockFalling);
            Assert.True(Data.Timer > 0 && Data.TimerActive && Data.TotalPlayTime > 0);

            // Three rocks of a colour side by side on a free row.
            int z = Enumerable.Range(1, 8).First(r => Enumerable.Range(1, 3).All(x => !Data.CaveData.IsOccupied(x, r)));
            Data.CreateRock(1, z, 5, 0);
            Data.CreateRock(2, z, 5, 0);
            Rock last = (Rock)Data.CreateRock(3, z, 5, 0);
            Data.CheckMatches(last);
            // At least 300 rather than exactly 300, since the survival run may already have
            // scored.
            Assert.True(Data.Score >= 300);
            Assert.IsType<Behavior_RockCrumble>(last.Behavior);
        }

        [Fact]
        public void CoopStartsFromTheMultiplayerMenu()
        {
            // Trial mode is lifted for this test and put back in finally, so a failing assert
            // cannot leave the shared Guide out of trial.
            Guide.SetTrialModeForTest(false);
            try
            {
                Screen screen = Drive.Press(game, Drive.Press(game, Enter(new MainMenuScreen(game)), Keys.S), Keys.V);
                Assert.IsType<MPMenuScreen>(screen);
                screen = Drive.Press(game, Drive.Press(game, Drive.Press(game, screen, Keys.RightControl), Keys.V), Keys.V);   // two joins; co-op; red
                Assert.IsType<GameScreen>(screen);
                Assert.True(Data.IsSurvivalModeMultiplayer() && Data.TwoPlayers);
                Assert.Equal(2, Data.EntityList.OfType<Miner>().Count());
                screen = Wait(screen, 4);
                Assert.IsType<GameState_Survival>(Data.GameState);
            }
            finally
            {
                Guide.SetTrialModeForTest(true);
            }
        }

        [Fact]
        public void StoryLevelExitsToTheNextThenLivesRunOutAndContinueGoesOn()
        {
            Screen screen = Drive.Press(game, Drive.Press(game, SlotScreen(), Keys.V), Keys.V);   // empty slot 0, red miner
            Assert.IsType<GameScreen>(screen);
            Assert.Equal(1, Data.Level);
            // Starting on the slot writes Game0.xml at once, before any level is played.
            Assert.NotNull(GameData.LoadSaveData("Game0.xml"));

            screen = Wait(screen, 6, () => Data.EntityList.OfType<Miner>().Any(m => m.Behavior is Behavior_MinerUserInput));
            Entity exit = Data.EntityList.First(e => e.Desc.type == EntityType.Trigger_ExitLevel);
            // The player is placed 72 units left of the exit, and D is held to walk into it.
            Player(0).Transform.Position = exit.Transform.Position - new Vector3(72, 0, 0);
            screen = Wait(screen, 2, () => Data.GameState is GameState_ExitLevel, Keys.D);   // walk right, out
            screen = Wait(screen, 4, () => Data.GameState is GameState_StartLevel);
            Assert.Equal(2, Data.Level);
            // Level 2's map is 12 tiles wide, so this checks the next map really loaded, not just
            // the level number.
            Assert.Equal(12, Data.CaveData.CaveSizeX);

            // With one life left, the forced death below must end the game.
            Data.NumLives = 1;
            screen = Wait(screen, 6, () => Data.GameState is GameState_Level);
            // SetBehavior with a death behaviour kills the player without waiting for a hazard.
            Player(0).SetBehavior(new Behavior_MinerDeath(Player(0)));
            screen = Wait(screen, 6, () => Data.GameState is GameState_GameOver);
            // One more frame lets the game screen switch to GameOverScreen after the state turns
            // to game over.
            screen = Drive.Step(game, screen, 0.05f);
            Assert.IsType<GameOverScreen>(screen);

            screen = Drive.Press(game, screen, Keys.V);   // Continue
            Assert.IsType<GameScreen>(screen);
            // Continue refills lives to NUM_LIVES and restarts the same level rather than level 1.
            Assert.Equal(SaveData.NUM_LIVES, Data.NumLives);
            Assert.Equal(2, Data.Level);
            Assert.IsType<GameState_StartLevel>(Data.GameState);
        }

        [Fact]
        public void BattleDeathCreditsTheOtherPlayer()
        {
            Screen screen = Drive.Press(game, Enter(new CharacterSelectScreen(game, -3)), Keys.V);
            // The argument -3 leads to a battle, shown by the screen type and an arena level from
            // 985 to 995.
            Assert.IsType<BattleGameScreen>(screen);
            Assert.InRange(Data.Level, 985, 995);
            screen = Wait(screen, 6, () => Data.GameState is GameState_Battle);
            Assert.IsType<GameState_Battle>(Data.GameState);

            int wins = Data.Player1Wins;
            Player(1).SetBehavior(new Behavior_MinerDeath(Player(1)));
            // Player two's death credits player one inside SetBehavior itself, with no frame
            // stepped in between.
            Assert.Equal(wins + 1, Data.Player1Wins);
            Assert.Equal(0, Data.WinningPlayer);

            screen = Wait(screen, 10, () => Data.GameState is GameState_BattleGameOver);
            screen = Drive.Step(game, screen, 0.05f);
            Assert.IsType<BattleScoreScreen>(screen);
        }

        [Fact]
        public void SaveSlotIsWrittenReadBackAndDeleted()
        {
            Screen screen = SlotScreen();
            screen = Drive.Press(game, Drive.Press(game, screen, Keys.D), Keys.D);   // slot 2
            screen = Drive.Press(game, Drive.Press(game, screen, Keys.V), Keys.D);   // blue miner
            screen = Drive.Press(game, screen, Keys.V);
            Assert.IsType<GameScreen>(screen);
            // iPlayerSelected 1 is the blue miner chosen above, read back from the file the start
            // wrote.
            Assert.Equal(1, GameData.LoadSaveData("Game2.xml").iPlayerSelected);

            Data.SaveLevel = 7;
            Data.Save();
            Data.NewGame(2);
            // NewGame runs between Save and Load, so the values checked next are the ones Load
            // read from Game2.xml.
            Data.Load("Game2.xml");
            Assert.Equal(7, Data.Level);
            Assert.Equal(1, Data.PlayerSelected);

            screen = SlotScreen();
            screen = Drive.Press(game, Drive.Press(game, screen, Keys.D), Keys.D);
            screen = Drive.Press(game, Drive.Press(game, Drive.Press(game, screen, Keys.F), Keys.W), Keys.V);   // delete, Yes
            // After the delete is confirmed, LoadSaveData gives null because the file is gone.
            Assert.Null(GameData.LoadSaveData("Game2.xml"));
        }

        [Fact]
        public void MatchesCombosAndLives()
        {
            BasicEventInt3 combo = null;
            // The handler keeps the last Combo event, so combo stays null until a match raises
            // one.
            EventHandler onCombo = e => combo = (BasicEventInt3)e;
            Data.RegisterEvent("Combo", onCombo);
            try
            {
                Data.NewGame(0);
                Data.Level = 1;
                Data.LoadMap();

                // Map001's row z = 5 is free from x = 1 to 8.
                Data.CreateRock(1, 5, 3, 0);
                // Two rocks of colour 3 are not a match, so no Combo yet.
                Data.CheckMatches((Rock)Data.CreateRock(2, 5, 3, 0));
                Assert.Null(combo);
                Data.CreateRock(4, 5, 3, 0);
                Data.CreateRock(5, 5, 4, 0);
                // Placing colour 3 at x = 3 completes four in a row, x 1..4, while the colour-4
                // rock at x = 5 stays out. The Combo carries the count 4 and 800 points for the
                // four rocks.
                Data.CheckMatches((Rock)Data.CreateRock(3, 5, 3, 0));
                Assert.Equal(4, combo.Param);
                Assert.Equal(800, combo.Param2);
                Assert.Equal(800, Data.Score);
                // The rock of the other colour at (5,5) stays idle instead of crumbling.
                Assert.IsType<Behavior_RockIdle>(Data.CaveData.GetTile(5, 5).entity.Behavior);

                Data.GainLife();
                Assert.Equal(SaveData.NUM_LIVES + 1, Data.NumLives);
                // ContinueGame resets lives to NUM_LIVES and the score to 0, while the best score
                // keeps the 800.
                Data.ContinueGame();
                Assert.Equal(SaveData.NUM_LIVES, Data.NumLives);
                Assert.Equal(0, Data.Score);
                Assert.Equal(800, Data.SaveData.iBestScore);
            }
            finally
            {
                Data.UnregisterEvent("Combo", onCombo);
            }
        }

        [Fact]
        public void TrialEndsTheCampaignAfterLevelTwentyAndTheFullGameAfterEighty()
        {
            bool noMore = false;
            EventHandler onNoMore = e => noMore = true;
            Data.RegisterEvent("NoMoreLevels", onNoMore);
            try
            {
                // In trial mode, an exit toward level 21 lands on 997 instead; out of trial, an
                // exit toward 81 keeps 81.
                Assert.Equal(997, ExitTo(21));
                Guide.SetTrialModeForTest(false);
                Assert.Equal(81, ExitTo(81));
                // Loading level 81 must raise NoMoreLevels.
                Data.LoadMap();
                Assert.True(noMore);
            }
            finally
            {
                Guide.SetTrialModeForTest(true);
                Data.UnregisterEvent("NoMoreLevels", onNoMore);
            }
        }

        static int ExitTo(int next)
        {
            Data.NewGame(0);
            Data.Level = 12;
            Data.NextLevel = next;
            // The state is entered on its own, outside any screen, with level 12 as the level
            // being left.
            GameState exit = new GameState_ExitLevel(GameState_ExitLevel.ExitReason.Exit);
            exit.EnterState(null);
            // One Update with 3 s elapsed must return the start-level state; by then Data.Level
            // holds the level that was actually chosen.
            Assert.IsType<GameState_StartLevel>(exit.Update(TimeSpan.Zero, TimeSpan.FromSeconds(3)));
            return Data.Level;
        }
    }
}
