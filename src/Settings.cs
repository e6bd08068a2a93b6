/*
 * User preferences kept as public fields: media paths, window title, FPS display, volumes, locale,
 * shadows, an axis-inversion flag, and two players' key bindings for pad buttons and stick
 * directions. Load reads the XML file from the storage container, writing a default file first
 * when none exists, and falls back to defaults when storage is unavailable or the read throws.
 * Load then applies the volumes to Sound and rebuilds MediaPath. Save writes the same XML and
 * commits the container.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System.IO;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;

namespace CaveIn
{
    public class Settings
    {
        /// <summary>
        /// StoredMediaPath is the relative value that gets persisted. MediaPath is overwritten in
        /// Load from the title location plus this value, so any saved MediaPath is discarded.
        /// </summary>
        public string StoredMediaPath = "Content\\";
        public string MediaPath = "Content\\";
        public string WindowTitle = "CaveIn";
        public bool FPSEnabled = false;
        public float SFXVolume = 1.0f;
        public float MusicVolume = 1.0f;
        public StringTable.eLocale Locale = StringTable.eLocale.Unknown;
        public bool ShadowsEnabled = true;
        public bool RockthrowerXAxisInverted = false;

        public Keys Player1Start = Keys.LeftControl;
        public Keys Player1Back = Keys.LeftShift;
        public Keys Player1A = Keys.V;
        public Keys Player1B = Keys.G;
        public Keys Player1X = Keys.F;
        public Keys Player1Y = Keys.T;
        /// <summary>
        /// The stick directions use the same A/D/S/W keys as the d-pad bindings below, so one key
        /// press can drive both inputs.
        /// </summary>
        public Keys Player1ThumbstickLeftXmin = Keys.A;
        public Keys Player1ThumbstickLeftXmax = Keys.D;
        public Keys Player1ThumbstickLeftYmin = Keys.S;
        public Keys Player1ThumbstickLeftYmax = Keys.W;
        public Keys Player1Left = Keys.A;
        public Keys Player1Right = Keys.D;
        public Keys Player1Down = Keys.S;
        public Keys Player1Up = Keys.W;
        public Keys Player1LeftTrigger = Keys.Q;
        public Keys Player1RightTrigger = Keys.E;

        public Keys Player2Start = Keys.RightControl;
        public Keys Player2Back = Keys.RightShift;
        public Keys Player2A = Keys.Home;
        public Keys Player2B = Keys.End;
        public Keys Player2X = Keys.PageUp;
        public Keys Player2Y = Keys.PageDown;
        public Keys Player2ThumbstickLeftXmin = Keys.Left;
        public Keys Player2ThumbstickLeftXmax = Keys.Right;
        public Keys Player2ThumbstickLeftYmin = Keys.Down;
        public Keys Player2ThumbstickLeftYmax = Keys.Up;
        public Keys Player2Left = Keys.Left;
        public Keys Player2Right = Keys.Right;
        public Keys Player2Down = Keys.Down;
        public Keys Player2Up = Keys.Up;
        public Keys Player2LeftTrigger = Keys.Insert;
        public Keys Player2RightTrigger = Keys.Delete;


        /// <summary>
        /// Without valid storage and a container this returns with nothing written, and any
        /// exception during writing is swallowed.
        /// </summary>
        public void Save(string filename)
        {
            if (false == CaveInGame.HasValidStorage ||
                false == CaveInGame.HasValidContainer)
            {
                return;
            }

            // Open a storage container.
            StorageContainer storageContainer = CaveInGame.StorageContainer;

            string path = Path.Combine(storageContainer.Path, filename);
            try
            {
                using Stream stream = File.Create(path);

                // XmlSerializer writes every public field of the class, so adding a public field
                // here adds it to the saved file.
                XmlSerializer serializer = new XmlSerializer(typeof(Settings));
                serializer.Serialize(stream, this);

                stream.Close();

                // The container is committed only after the stream is closed, so the file is
                // complete before the commit.
                CaveInGame.CommitStorageContainer();
            }
            catch
            {
            }
        }

        public static Settings Load(string filename)
        {
            Settings settings = null;
            if (CaveInGame.HasValidStorage &&
                CaveInGame.HasValidContainer)
            {
                // Open a storage container.
                StorageContainer storageContainer = CaveInGame.StorageContainer;
                string path = Path.Combine(storageContainer.Path, filename);

                try
                {
                    // This check sits inside the try, so a failure while creating the default file
                    // also ends in default settings.
                    if (false == File.Exists(path))
                    {
                        // Create an empty settingsfile and save it. (build a file)
                        Settings s = new Settings();
                        s.Save(filename);
                        CaveInGame.CommitStorageContainer();

                        // Open a storage container again.
                        storageContainer = CaveInGame.StorageContainer;
                    }
                    using Stream stream = File.OpenRead(path);

                    XmlSerializer serializer = new XmlSerializer(typeof(Settings));
                    // Deserialization starts from the field initializers, so any setting absent
                    // from an older file keeps its default.
                    settings = (Settings)serializer.Deserialize(stream);

                    stream.Close();
                }
                catch
                {
                    // Create default settings. (file was busted?)
                    settings = new Settings();
                }
            }
            else
            {
                settings = new Settings();
            }

            // Volumes are applied on every path, including the fallbacks, so Sound always matches
            // the returned settings.
            Sound.SFXVolume = settings.SFXVolume;
            Sound.MusicVolume = settings.MusicVolume;
            settings.MediaPath = Path.Combine(StorageContainer.TitleLocation, settings.StoredMediaPath);

            return settings;
        }
    }
}
