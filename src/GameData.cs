using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CaveIn
{
    /// <summary>
    /// The game's model: entities, rules, modes, the state machine and the save slots.
    /// </summary>
    public class GameData : EventClass
    {
        public GameData(Game game) { }

        public CaveData CaveData { get; private set; }
        public List<Entity> EntityList { get; private set; } = new List<Entity>();
        public Random Random { get; private set; } = new Random();
        public StringTable StringTable { get; private set; } = new StringTable();
        public SaveData SaveData { get; private set; } = new SaveData();
        public GameState GameState { get; private set; }

        public int Level { get; set; }
        public int NextLevel { get; set; }
        public int LastLevel { get; set; }
        public int SaveLevel { get; set; }
        public bool CustomLevels { get; set; }
        public bool Paused { get; set; }
        public bool GameOver { get; set; }
        public int PlayerSelected { get; set; }
        public bool TwoPlayers { get; set; }
        public int NumLives { get; set; }
        public int NumDynamite { get; set; }
        public int NextRockColor { get; set; }
        public int NumRescued { get; set; }
        public int TotalRescued { get; set; }
        public int NumCasualties { get; set; }
        public int TotalCasualties { get; set; }
        public int Score { get; set; }
        public float Timer { get; set; }
        public bool TimerActive { get; set; }
        public float TotalPlayTime { get; set; }
        public int WinningPlayer { get; set; }
        public int Player1Wins { get; set; }
        public int Player2Wins { get; set; }
        public Vector3 PlayDirection { get; set; }
        public bool bInvincible;

        public void LoadStrings() { }
        public Entity CreateEntity(EntityDesc desc) { return null; }
        public Entity CreateRock(int x, int z, int color, int count) { return null; }
        public void RemoveEntity(Entity e) { }
        public void ClearEntities() { }
        public void CheckMatches(Rock rock) { }
        public void FindRockColor() { }
        public void GainPoints(int points) { }
        public void GainLife() { }
        public void MinerRescue() { }
        public void AddTotalCasualties() { }
        public void StartGame() { }
        public bool Update(TimeSpan time, TimeSpan elapsedTime) { return false; }
        public void LoadMap() { }
        public void NewGame(int slot) { }
        public void SurvivalGame(int playerSelected) { }
        public void SurvivalGameCoop(int playerSelected) { }
        public void BattleGame(int playerSelected) { }
        public bool IsSurvivalMode() { return false; }
        public bool IsSurvivalModeSinglePlayer() { return false; }
        public bool IsSurvivalModeMultiplayer() { return false; }
        public bool IsBattleMode() { return false; }
        public bool IsNotStoryMode() { return false; }
        public void Load(string filename) { }
        public void Save() { }
        public void ContinueGame() { }
        public void PlayerBeatGame() { }
        public static SaveData LoadSaveData(string filename) { return null; }
        public static void SaveSaveData(string filename, SaveData data) { }
        public static void DeleteSaveData(string filename) { }
    }
}
