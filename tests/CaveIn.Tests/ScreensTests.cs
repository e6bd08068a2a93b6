/*
 * Walks whole screen flows by key presses, drawing every frame: boot from the logo to the title,
 * the multiplayer battle and editor screens with trial mode off, the title's level-select key
 * combination, and the trial-mode buy screen with signing in. Press and Frames call Render after
 * every step so each reached screen's drawing code runs too. Because all test classes share the
 * one game, finally blocks put back trial mode, the active pads, the pause flag and player
 * storage.
 */
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace CaveIn.Tests
{
    [Collection("Game")]
    public class ScreensTests
    {
        readonly Game game;

        public ScreensTests(GameFixture fixture)
        {
            game = fixture.Game;
        }

        // Each key pressed for a frame and released for one; every frame also drawn, as Game.Draw would.
        Screen Press(Screen screen, params Keys[] keys)
        {
            foreach (Keys key in keys)
            {
                screen = Drive.Step(game, screen, 0.05f, key);
                screen.Render();
                screen = Drive.Step(game, screen, 0.05f);
                screen.Render();
            }
            return screen;
        }

        /// <summary>
        /// Steps with no keys held, 0.05 seconds a frame, drawing each; used where a screen moves
        /// on by time, such as storage or a level's start.
        /// </summary>
        Screen Frames(Screen screen, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                screen = Drive.Step(game, screen, 0.05f);
                screen.Render();
            }
            return screen;
        }

        /// <summary>
        /// Starts a screen as if nothing came before it.
        /// </summary>
        static Screen Enter(Screen screen)
        {
            screen.OnEnterScreen(null);
            return screen;
        }

        [Fact]
        public void UnlockedMultiplayerAndEditorScreensOpenAndDraw()
        {
            bool paused = CaveInGame.GameData.Paused;
            Screen.SetActivePlayerIndex(PlayerIndex.One);
            // Trial mode off unlocks the multiplayer and editor menu entries; finally turns it
            // back on.
            Guide.SetTrialModeForTest(false);
            try
            {
                // Boot as the game does: the logo, storage, settings and strings, then the title.
                Screen screen = Frames(Press(Enter(new XNAScreen(game)), Keys.V), 40);
                Assert.IsType<TitleScreen>(screen);
                // V leaves the title for the main menu, S moves down one entry and V picks
                // multiplayer.
                screen = Press(screen, Keys.V, Keys.S, Keys.V);
                Assert.IsType<MPMenuScreen>(screen);
                screen = Press(screen, Keys.RightControl, Keys.S, Keys.S, Keys.V);   // player two joins; battle scores
                // Five more frames confirm the score screen stays up rather than passing through.
                Assert.IsType<BattleScoreScreen>(Frames(screen, 5));
                screen = Press(screen, Keys.G);
                Assert.IsType<MPMenuScreen>(screen);
                screen = Press(screen, Keys.RightControl, Keys.S, Keys.V, Keys.V);    // battle; red miner
                Assert.IsType<BattleGameScreen>(screen);
                // Forty frames of battle must leave the game screen in place.
                screen = Frames(screen, 40);
                Assert.IsType<BattleGameScreen>(screen);
                screen = Press(screen, Keys.LeftControl, Keys.S, Keys.S, Keys.S, Keys.V, Keys.W, Keys.V);   // pause, Quit, Yes
                Assert.IsType<MPMenuScreen>(screen);

                // G backs out to the main menu, three Downs reach the level editor, and V picks
                // it, which asks for player storage first.
                screen = Press(screen, Keys.G, Keys.S, Keys.S, Keys.S, Keys.V);
                Assert.IsType<PlayerStorageScreen>(screen);
                screen = Frames(screen, 20);
                Assert.IsType<EditorScreen>(screen);
                screen = Press(screen, Keys.V);
                Assert.IsType<EditMapScreen>(Frames(screen, 5));
            }
            finally
            {
                Guide.SetTrialModeForTest(true);
                Screen.SetActivePlayerIndex(PlayerIndex.One);
                Screen.SetActivePlayer2Index(PlayerIndex.One);
                CaveInGame.GameData.Paused = paused;
            }
        }

        [Fact]
        public void LevelSelectFromTheTitlesComboPlaysTheChosenCave()
        {
            Guide.SetTrialModeForTest(false);
            try
            {
                // The title takes this sequence of held and pressed keys as the level-select
                // combination and goes to player storage.
                Screen screen = Press(Enter(new TitleScreen(game)), Keys.LeftControl, Keys.Q, Keys.E, Keys.Q, Keys.E, Keys.Q, Keys.E, Keys.Q, Keys.E);
                Assert.IsType<PlayerStorageScreen>(screen);
                screen = Frames(screen, 20);
                Assert.IsType<WorldViewScreen>(screen);
                screen = Press(screen, Keys.D, Keys.D, Keys.V);   // world 1, level 3
                Assert.IsType<GameScreen>(screen);
                // Eighty frames, four seconds of game time, let the chosen level load and start.
                screen = Frames(screen, 80);
                Assert.IsType<GameState_Level>(CaveInGame.GameData.GameState);
                // Level 3 and the title "Cave 1-3" confirm the two D presses moved from the first
                // level to the third.
                Assert.Equal(3, CaveInGame.GameData.Level);
                Assert.Equal("Cave 1-3", CaveInGame.GameData.CaveData.CaveTitle);
            }
            finally
            {
                Guide.SetTrialModeForTest(true);
                CaveInGame.ReleasePlayerStorageContainer();   // the next player picks storage anew
            }
        }

        [Fact]
        public void BuyScreenReturnsWhereItCameFromAndBuysNothing()
        {
            // The private overlay field shows whether a message is up on a screen.
            FieldInfo overlay = typeof(Screen).GetField("overlay", BindingFlags.NonPublic | BindingFlags.Instance);
            // The other tests turn trial mode back on in finally, so it must be on here.
            Assert.True(Guide.IsTrialMode);
            // The one profile may be signed in on pad One by an earlier test: signing it in on pad
            // Two signs pad One out.
            Screen.SetActivePlayerIndex(PlayerIndex.Two);
            Guide.ShowSignIn(1, true);
            Screen.SetActivePlayerIndex(PlayerIndex.One);
            try
            {
                Screen screen = Press(Enter(new TitleScreen(game)), Keys.F);   // X
                Assert.IsType<BuyMeScreen>(screen);
                // G on the buy screen returns to the title it came from.
                Assert.IsType<TitleScreen>(screen = Press(screen, Keys.G));
                Assert.IsType<MainMenuScreen>(screen = Press(screen, Keys.V));
                Assert.IsType<BuyMeScreen>(screen = Press(screen, Keys.S, Keys.V));             // Multiplayer
                Assert.IsType<MainMenuScreen>(screen = Press(screen, Keys.G));
                Assert.IsType<BuyMeScreen>(screen = Press(screen, Keys.S, Keys.S, Keys.S, Keys.V));   // Level Editor

                // Not signed in: A shows the sign-in message; dismissing it signs in, and the retried
                // purchase buys nothing.
                screen = Press(screen, Keys.V);
                // With nobody signed in on pad One, A raises the sign-in message instead of the
                // marketplace.
                Assert.IsType<MessageOverlay>(overlay.GetValue(screen));
                Assert.Null(Gamer.SignedInGamers[PlayerIndex.One]);
                // V dismisses the message and two frames let the sign-in finish; the overlay is
                // then gone and pad One has a gamer.
                screen = Frames(Press(screen, Keys.V), 2);
                Assert.IsType<BuyMeScreen>(screen);
                Assert.Null(overlay.GetValue(screen));
                Assert.NotNull(Gamer.SignedInGamers[PlayerIndex.One]);
                Assert.IsType<MainMenuScreen>(screen = Press(screen, Keys.G));

                // Signed in: A opens the marketplace, which buys nothing, and goes to the title.
                Assert.IsType<BuyMeScreen>(screen = Press(screen, Keys.S, Keys.V));
                Assert.IsType<TitleScreen>(screen = Press(screen, Keys.V));
                // The marketplace buys nothing, so trial mode stays on and the multiplayer entry
                // still leads to the buy screen.
                Assert.True(Guide.IsTrialMode);
                Assert.IsType<BuyMeScreen>(Press(screen, Keys.V, Keys.S, Keys.V));            // still greyed
            }
            finally
            {
                Screen.SetActivePlayerIndex(PlayerIndex.One);
            }
        }
    }
}
