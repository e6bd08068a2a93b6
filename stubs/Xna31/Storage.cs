using System;
using System.IO;

// Stands in for XNA 3.1's Microsoft.Xna.Framework.Storage (Xbox Live storage devices). A device is
// the user's local data folder (Environment.SpecialFolder.LocalApplicationData: $XDG_DATA_HOME or
// ~/.local/share); a container is a folder in it per title, and per player for a player's device.
namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        readonly PlayerIndex? player;

        internal StorageDevice(PlayerIndex? player)
        {
            this.player = player;
        }

        /// <summary>
        /// A local folder is never removed the way a memory unit was.
        /// </summary>
        public bool IsConnected { get { return true; } }

        public StorageContainer OpenContainer(string titleName)
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), titleName);
            if (player.HasValue)
            {
                path = Path.Combine(path, "Player" + player.Value);
            }
            Directory.CreateDirectory(path);
            return new StorageContainer(this, path);
        }
    }

    public class StorageContainer : IDisposable
    {
        bool isDisposed;

        internal StorageContainer(StorageDevice device, string path)
        {
            StorageDevice = device;
            Path = path;
        }

        /// <summary>
        /// The title's folder as MonoGame's TitleContainer and ContentManager take it: relative, so
        /// the empty string (ContentManager refuses rooted asset names). File IO resolves the same
        /// relative paths against the working folder, which is the output folder.
        /// </summary>
        public static string TitleLocation { get { return ""; } }

        public string Path { get; }

        public StorageDevice StorageDevice { get; }

        public bool IsDisposed { get { return isDisposed; } }

        /// <summary>
        /// Commits: files are written straight into the folder, so nothing is left to flush.
        /// </summary>
        public void Dispose()
        {
            isDisposed = true;
        }
    }
}
