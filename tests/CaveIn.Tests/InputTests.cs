/*
 * Checks that keys stand in for gamepad buttons by driving real screens through Drive: menus move
 * and go back, the title's quit prompt takes a second press to answer, another pad's A at the
 * title takes over the game, and GamePadHelper's pressed and held flags follow the frame a key
 * went down. The tests share the one fixture game, so Dispose puts both active player indices back
 * to pad One after each test.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace CaveIn.Tests
{
    /// <summary>
    /// The "Game" collection shares one GameFixture with the other test classes, and the assembly
    /// turns test parallelization off, so no two tests drive the shared screens and statics at
    /// once.
    /// </summary>
    [Collection("Game")]
    public class InputTests : System.IDisposable
    {
        readonly Game game;

        public InputTests(GameFixture fixture)
        {
            game = fixture.Game;
        }

        // Player two's A at the title makes pad Two the active one; the other tests play as pad One.
        public void Dispose()
        {
            Screen.SetActivePlayerIndex(PlayerIndex.One);
            Screen.SetActivePlayer2Index(PlayerIndex.One);
        }

        /// <summary>
        /// Each row gives the keys for A, Down and B; the second row uses Home and End, the keys
        /// the storage test below presses as player two, so that row can leave pad Two active until
        /// Dispose resets it.
        /// </summary>
        [Theory]
        [InlineData(Keys.V, Keys.S, Keys.G)]
        [InlineData(Keys.Home, Keys.Down, Keys.End)]
        public void BoundKeysDriveTheMenus(Keys a, Keys down, Keys b)
        {
            Screen screen = new TitleScreen(game);
            screen.OnEnterScreen(null);
            screen = Drive.Press(game, screen, a);
            Assert.IsType<MainMenuScreen>(screen);
            // Three Down presses move the cursor three entries before A picks one; the assert pins
            // that entry to HelpOptionsScreen.
            screen = Drive.Press(game, Drive.Press(game, Drive.Press(game, screen, down), down), a);
            Assert.IsType<HelpOptionsScreen>(screen);
            screen = Drive.Press(game, screen, b);
            Assert.IsType<MainMenuScreen>(screen);
            screen = Drive.Press(game, screen, b);
            Assert.IsType<TitleScreen>(screen);
            // B asks whether to quit; the same press does not answer it, A answers the default No.
            screen = Drive.Press(game, Drive.Press(game, screen, b), a);
            Assert.IsType<TitleScreen>(screen);
            // A further A reaching the main menu shows the quit prompt closed after No instead of
            // still waiting for an answer.
            Assert.IsType<MainMenuScreen>(Drive.Press(game, screen, a));
        }

        [Fact]
        public void AnotherPadsBAtTheTitleReleasesThePreviousPlayersStorage()
        {
            // Player one signs in and picks storage, as the story menu does.
            Screen.SetActivePlayerIndex(PlayerIndex.One);
            // The loop stops at GameSelectScreen or after 20 frames (one second of game time); the
            // assert checks the container was opened rather than trusting the loop's end.
            Screen screen = new PlayerStorageScreen(game);
            screen.OnEnterScreen(null);
            for (int i = 0; i < 20 && !(screen is GameSelectScreen); i++)
                screen = Drive.Step(game, screen, 0.05f);
            Assert.NotNull(CaveInGame.PlayerStorageContainer);

            // Player two asks to quit, answers No, then takes the game with A.
            screen = new TitleScreen(game);
            screen.OnEnterScreen(null);
            screen = Drive.Press(game, Drive.Press(game, screen, Keys.End), Keys.Home);
            Assert.IsType<TitleScreen>(screen);
            // Taking the game moves the active player to pad Two, and the storage device being
            // null shows player one's storage was let go.
            Assert.IsType<MainMenuScreen>(Drive.Press(game, screen, Keys.Home));
            Assert.Equal(PlayerIndex.Two, Screen.GetActivePlayerIndex());
            Assert.Null(CaveInGame.PlayerStorageDevice);
        }

        [Fact]
        public void PressedOnTheUpdateItWentDownHeldWhileDown()
        {
            GamePadHelper pad = new GamePadHelper(PlayerIndex.One);
            pad.Update(game, new KeyboardState(Keys.V, Keys.W));
            // One Update with V and W down sets both the pressed and held flags for A and Up.
            Assert.True(pad.APressed && pad.AHeld && pad.UpPressed && pad.UpHeld);
            // Reading APressed again with no Update in between gives false, so reading a pressed
            // flag clears it.
            Assert.False(pad.APressed);
            Assert.Equal(1.0f, pad.ThumbStickLeftY);
            pad.Update(game, new KeyboardState(Keys.V, Keys.W));
            Assert.False(pad.APressed || pad.UpPressed);
            Assert.True(pad.AHeld && pad.UpHeld);
            // With V and W up both held flags clear, and key A alone acts as left: stick X at -1.0
            // and LeftPressed set.
            pad.Update(game, new KeyboardState(Keys.A));
            Assert.False(pad.AHeld || pad.UpHeld);
            Assert.Equal(-1.0f, pad.ThumbStickLeftX);
            Assert.True(pad.LeftPressed);
        }
    }
}
