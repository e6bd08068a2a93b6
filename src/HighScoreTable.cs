using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using System.Xml.Serialization;

namespace CaveIn
{
    /// <summary>
    /// Sorted high score list of MaxHighScores ranked rows plus one spare ninth row, saved as XML
    /// in the storage container.
    /// </summary>
    public class HighScoreTable
    {
        public struct HighScoreEntry
        {
            public string   PlayerName;
            public int      Player;
            public int      Score;
            public int      PlayTime;

            public HighScoreEntry(string playerName, int player, int score, int playtime)
            {
                PlayerName = playerName;
                Player = player;
                Score = score;
                PlayTime = playtime;
            }
        }

        /// <summary>
        /// The list holds MaxHighScores + 1 entries; the last is the unranked slot that
        /// AddScoreEntry returns for a score that misses the table.
        /// </summary>
        public const int MaxHighScores = 8;

        List<HighScoreEntry> m_HighScoreEntries = new List<HighScoreEntry>(10);

        internal int TotalSeconds(int mins, int secs)
        {
            // Play time is stored in seconds, e.g. 38 min 34 s gives 2314.
            return (mins * 60) + secs;
        }

        public List<HighScoreEntry> HighScoreList
        {
            get { return m_HighScoreEntries; }
        }

        public HighScoreTable()
        {
        }

        /// <summary>
        /// Default table: eight descending scores plus the empty ninth row, which keeps the count
        /// at MaxHighScores + 1.
        /// </summary>
        public void CreateFakeEntries()
        {
            m_HighScoreEntries.Clear();
            m_HighScoreEntries.Add(new HighScoreEntry("Digger"      , 0, 50000, TotalSeconds(38, 34)));
            m_HighScoreEntries.Add(new HighScoreEntry("Rocky"       , 1, 45000, TotalSeconds(36, 18)));
            m_HighScoreEntries.Add(new HighScoreEntry("Pebble"      , 0, 40000, TotalSeconds(31,  2)));
            m_HighScoreEntries.Add(new HighScoreEntry("Slate"       , 1, 35000, TotalSeconds(29, 58)));
            m_HighScoreEntries.Add(new HighScoreEntry("Flint"       , 0, 30000, TotalSeconds(26, 33)));
            m_HighScoreEntries.Add(new HighScoreEntry("Garnet"      , 1, 25000, TotalSeconds(23, 10)));
            m_HighScoreEntries.Add(new HighScoreEntry("Quartz"      , 0, 20000, TotalSeconds(19, 49)));
            m_HighScoreEntries.Add(new HighScoreEntry("Shale"       , 2, 15000, TotalSeconds(18, 24)));
            m_HighScoreEntries.Add(new HighScoreEntry(""            , 1,     0, TotalSeconds( 0,  0)));
        }

        public void Save(string filename)
        {
            // Without storage nothing is written and no error is raised.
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

                XmlSerializer serializer = new XmlSerializer(typeof(HighScoreTable));
                serializer.Serialize(stream, this);

                stream.Close();

                // Nothing reaches the device until the container is committed.
                CaveInGame.CommitStorageContainer();
            }
            catch
            {
            }
        }

        public static HighScoreTable Load(string filename)
        {
            if (false == CaveInGame.HasValidStorage ||
                false == CaveInGame.HasValidContainer)
            {
                HighScoreTable table = new HighScoreTable();
                table.CreateFakeEntries();

                return table;
            }

            // Open a storage container.
            StorageContainer storageContainer = CaveInGame.StorageContainer;
            string path = Path.Combine(storageContainer.Path, filename);

            // On first run the defaults are written and then read back through the same path
            // below.
            if (false == File.Exists(path))
            {
                // Create an empty table and save it. (build a file)
                HighScoreTable table = new HighScoreTable();
                table.CreateFakeEntries();
                table.Save(filename);
                CaveInGame.CommitStorageContainer();

                // Open a storage container again.
                storageContainer = CaveInGame.StorageContainer;
            }

            try
            {
                using Stream stream = File.OpenRead(path);

                XmlSerializer serializer = new XmlSerializer(typeof(HighScoreTable));
                HighScoreTable table = (HighScoreTable)serializer.Deserialize(stream);

                stream.Close();

                return table;
            }
            catch
            {
                // Create an empty table. (file was busted?)
                HighScoreTable table = new HighScoreTable();
                table.CreateFakeEntries();

                return table;
            }
        }

        /// <summary>
        /// CheckScore
        /// </summary>
        /// <param name="score"></param>
        /// <returns>MaxHighScores if the score doesn't make the list, otherwise return the index where the score will be added.</returns>
        public int CheckScore(int score)
        {
            // A loaded table of the wrong size is replaced by the defaults, so the indexing below
            // stays in range.
            if (m_HighScoreEntries.Count != (MaxHighScores + 1))
            {
                CreateFakeEntries();
            }

            for (int i = 0; i < MaxHighScores; i++)
            {
                // The comparison is strictly greater, so a tie ranks below the entry already
                // there.
                if (score > m_HighScoreEntries[i].Score)
                {
                    return i;
                }
            }

            return MaxHighScores;
        }

        public int AddScoreEntry(string playerName, int player, int score, int playtime)
        {
            if (m_HighScoreEntries.Count != (MaxHighScores + 1))
            {
                CreateFakeEntries();
            }

            // Add it into sorted list.
            for (int i = 0; i < MaxHighScores; i++)
            {
                if (score > m_HighScoreEntries[i].Score)
                {
                    m_HighScoreEntries.Insert(i, new HighScoreEntry(playerName, player, score, playtime));
                    // After the insert the list has one extra row; removing index MaxHighScores
                    // + 1 restores the size.
                    m_HighScoreEntries.RemoveAt(MaxHighScores + 1);
                    return i;
                }
            }

            // Add at 9th position.
            m_HighScoreEntries.RemoveAt(MaxHighScores);
            m_HighScoreEntries.Insert(MaxHighScores, new HighScoreEntry(playerName, player, score, playtime));
            return MaxHighScores;
        }
    }
}
