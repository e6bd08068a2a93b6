/*
 * Holds one save slot's progress: levels, lives, chosen player, score and rescue statistics, and
 * mode flags. New instances start with NUM_LIVES lives and saveLevel 1, and GameSelectScreen reads
 * saveLevel, iPlayerSelected, iScore, iNumRescued and bExpertMode to draw a slot.
 */
using Microsoft.Xna.Framework;

namespace CaveIn
{
    public class SaveData
    {
        static public int SizeInBytes = 52;

        public const int START_LEVEL = 0;
        public const int FIRST_NONTUTORIAL_LEVEL = 11;

        public const int NUM_LIVES = 3;

        public const int PLAYER_SELECTED_DEFAULT = 0;

        public int gainLifeLevel;
        public int currentLevel;
        public int nextLevel;
        public int lastLevel;

        public int numLives = SaveData.NUM_LIVES;
        /// <summary>
        /// GameSelectScreen shows 1 as planet-zone 1-1 and treats 0 as a separate case.
        /// </summary>
        public int saveLevel = 1;

        /// <summary>
        /// Used by GameSelectScreen as an index into its badge textures.
        /// </summary>
        public int iPlayerSelected;

        public int iScore;
        public int iBestScore;
        public int iNumRescued;
        public int iNumCasualties;
        public float fTotalPlaytime;
        public int iNumDeaths;

        public bool bExpertMode;

        public bool bTwoPlayer;

        public SaveData()
        {
        }
    }
}
