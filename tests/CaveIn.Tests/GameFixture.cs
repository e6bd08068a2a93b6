using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CaveIn.Tests
{
    /// <summary>The game as Program starts it, booted to the title, with its storage in a temporary folder; one per test run.</summary>
    public class GameFixture : IDisposable
    {
        internal CaveInGame Game { get; private set; }

        public GameFixture()
        {
            string data = Path.Combine(Path.GetTempPath(), "CaveInTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            Game = new CaveInGame();
            Game.RunOneFrame();
            // Boot as the game does: the storage screen picks storage, loads settings, scores and strings.
            Screen screen = new StorageScreen(Game);
            screen.OnEnterScreen(null);
            for (int i = 0; i < 30 && screen.GetType() != typeof(TitleScreen); i++)
                screen = Drive.Step(Game, screen, 0.1f);
        }

        public void Dispose()
        {
            Game.Dispose();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    /// <summary>Drives a screen as CaveInGame.Update does, with the keys held (none for an empty list).</summary>
    internal static class Drive
    {
        static TimeSpan total = TimeSpan.Zero;

        public static Screen Step(Game game, Screen screen, float seconds, params Keys[] keys)
        {
            TimeSpan elapsed = TimeSpan.FromSeconds(seconds);
            total += elapsed;
            XInputHelper.Update(game, new KeyboardState(keys));
            Screen next = screen.Update(total, elapsed);
            if (next == null || next == screen)
                return screen;
            screen.OnExitScreen(next);
            next.OnEnterScreen(screen);
            return next;
        }

        /// <summary>A key pressed for one frame and released for the next.</summary>
        public static Screen Press(Game game, Screen screen, Keys key)
        {
            return Step(game, Step(game, screen, 0.05f, key), 0.05f);
        }
    }
}
