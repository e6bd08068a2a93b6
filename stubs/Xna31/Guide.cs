using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Storage;

// Stands in for XNA 3.1's Microsoft.Xna.Framework.GamerServices.Guide (the Xbox Live Guide). Not a
// rebuild: the game stays in trial mode (nothing buys it), sign-in gives one local profile named
// after the operating system's user, the storage selector hands out the local data folder at once,
// and keyboard input is one line read from the console.
namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        static bool isTrialMode = true;
        static Task<string> keyboardInput;
        static AsyncCallback keyboardCallback;

        /// <summary>
        /// Always true: the game is never bought. Only tests turn it off (SetTrialModeForTest).
        /// </summary>
        public static bool IsTrialMode { get { return isTrialMode; } }

        /// <summary>
        /// Test-only (internal, visible to CaveIn.Tests alone): nothing in the game can call it.
        /// </summary>
        internal static void SetTrialModeForTest(bool trialMode)
        {
            isTrialMode = trialMode;
        }

        /// <summary>
        /// True while keyboard input waits for its line.
        /// </summary>
        public static bool IsVisible { get { return keyboardInput != null; } }

        /// <summary>
        /// Buys nothing.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        /// <summary>
        /// Signs the one local profile in (not a guest) on the game's active pad, which is the pad
        /// that asks.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            Gamer.SignedInGamers.SignIn(ActivePlayerIndex(), new SignedInGamer(Environment.UserName));
        }

        // The game keeps its active pad in CaveIn.Screen; the Guide asks it there.
        static PlayerIndex ActivePlayerIndex()
        {
            Type screen = Type.GetType("CaveIn.Screen, CaveIn");
            if (screen == null)
            {
                return PlayerIndex.One;
            }
            return (PlayerIndex)screen.GetMethod("GetActivePlayerIndex").Invoke(null, null);
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            return SelectStorageDevice(null, callback, state);
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return SelectStorageDevice(player, callback, state);
        }

        // Completes at once with the device, calling the callback before returning.
        static IAsyncResult SelectStorageDevice(PlayerIndex? player, AsyncCallback callback, object state)
        {
            Task<StorageDevice> result = new Task<StorageDevice>(s => new StorageDevice(player), state);
            result.RunSynchronously();
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }

        /// <summary>
        /// Prints the title and description on the console and reads one line from standard input
        /// in the background; an empty line or no input gives the default text. The callback runs
        /// in GamerServicesComponent.Update once the line is read, as the Guide's did.
        /// </summary>
        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description,
            string defaultText, AsyncCallback callback, object state)
        {
            Console.WriteLine(title);
            Console.WriteLine(description);
            keyboardCallback = callback;
            keyboardInput = Task.Factory.StartNew(s =>
            {
                string line = Console.In.ReadLine();
                return string.IsNullOrEmpty(line) ? defaultText : line;
            }, state, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            return keyboardInput;
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return ((Task<string>)result).Result;
        }

        internal static void Update()
        {
            if (keyboardInput != null && keyboardInput.IsCompleted)
            {
                Task<string> result = keyboardInput;
                AsyncCallback callback = keyboardCallback;
                keyboardInput = null;
                keyboardCallback = null;
                if (callback != null)
                {
                    callback(result);
                }
            }
        }
    }
}
