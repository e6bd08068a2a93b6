using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace CaveIn
{
    /// <summary>
    /// The game's model: entities, rules, modes, the state machine and the save slots. It is also
    /// the event hub every entity, behaviour, state and screen talks through.
    /// </summary>
    public class GameData : EventClass
    {
        /// <summary>
        /// The four ways a game is played. Custom levels (the editor's test play) are story games.
        /// </summary>
        private enum GameMode
        {
            Story,
            Survival,
            SurvivalCoop,
            Battle,
        }

        /// <summary>
        /// Survival, single and co-op, is played on this map; battle picks 985-995 itself.
        /// </summary>
        private const int SURVIVAL_LEVEL = 998;

        private GameMode mode = GameMode.Story;
        private SaveData saveData = new SaveData();
        private string saveFile = "Game0.xml";

        public GameData(Game game)
        {
            // One cave for the whole run: Load clears its old wall colliders before reading the
            // next map, which a new CaveData would leave behind in the collider lists.
            CaveData = new CaveData();
        }

        #region Properties

        public CaveData CaveData { get; private set; }
        public List<Entity> EntityList { get; private set; } = new List<Entity>();
        public Random Random { get; private set; } = new Random();
        /// <summary>
        /// The strings that maps point at (level titles, hints, radio lines); see LoadStrings.
        /// </summary>
        public StringTable StringTable { get; private set; } = new StringTable();
        /// <summary>
        /// The current game's record. In the story it is the save slot's; the properties below
        /// read and write its fields, so Save writes what is being played.
        /// </summary>
        public SaveData SaveData { get { return saveData; } }
        public GameState GameState { get; private set; }

        public int Level
        {
            get { return saveData.currentLevel; }
            set { saveData.currentLevel = value; }
        }
        public int NextLevel
        {
            get { return saveData.nextLevel; }
            set { saveData.nextLevel = value; }
        }
        public int LastLevel
        {
            get { return saveData.lastLevel; }
            set { saveData.lastLevel = value; }
        }
        /// <summary>
        /// The level a loaded slot starts on; a save point sets it.
        /// </summary>
        public int SaveLevel
        {
            get { return saveData.saveLevel; }
            set { saveData.saveLevel = value; }
        }
        public int NumLives
        {
            get { return saveData.numLives; }
            set { saveData.numLives = value; }
        }
        public int Score
        {
            get { return saveData.iScore; }
        }
        public int TotalRescued
        {
            get { return saveData.iNumRescued; }
            set { saveData.iNumRescued = value; }
        }
        public int TotalCasualties
        {
            get { return saveData.iNumCasualties; }
            set { saveData.iNumCasualties = value; }
        }
        public float TotalPlayTime
        {
            get { return saveData.fTotalPlaytime; }
        }
        public int PlayerSelected
        {
            get { return saveData.iPlayerSelected; }
            set { saveData.iPlayerSelected = value; }
        }
        public bool TwoPlayers
        {
            get { return saveData.bTwoPlayer; }
        }

        public bool CustomLevels { get; set; }
        /// <summary>
        /// While set, Update leaves the entities, the state and the clocks standing still.
        /// </summary>
        public bool Paused { get; set; }
        public bool GameOver { get; set; }
        public int NumDynamite { get; set; }
        /// <summary>
        /// Colour (0-7) of the next rock dropped or shot; -1 while none is chosen.
        /// </summary>
        public int NextRockColor { get; set; } = -1;
        /// <summary>
        /// Miners rescued and lost in the current level; an exit adds them to the totals.
        /// </summary>
        public int NumRescued { get; set; }
        public int NumCasualties { get; set; }
        /// <summary>
        /// Count-down shown on the HUD; triggers set it, Update runs it down during play.
        /// </summary>
        public float Timer { get; set; }
        public bool TimerActive { get; private set; }
        public int WinningPlayer { get; set; } = -1;
        public int Player1Wins { get; set; }
        public int Player2Wins { get; set; }
        public Vector3 PlayDirection { get; set; }
        public bool Invincible { get; private set; }

        #endregion

        #region Strings

        /// <summary>
        /// Loads the locale's string table (Content\Locale\&lt;language&gt;.csv), the one map
        /// headers and text triggers index into.
        /// </summary>
        public void LoadStrings()
        {
            StringTable.LoadStrings(CaveInGame.Settings.MediaPath + "Locale\\", CaveInGame.Settings.Locale);
        }

        #endregion

        #region Entities

        /// <summary>
        /// Builds the entity of the description's type, adds it to the world and returns it (null
        /// for a type that has no entity). There is one camera: asking for another returns it.
        /// </summary>
        public Entity CreateEntity(EntityDesc desc)
        {
            Entity entity = null;

            switch (desc.type)
            {
                case EntityType.Miner: entity = new Miner(desc); break;
                case EntityType.Rock: entity = new Rock(desc); break;
                case EntityType.Save: entity = new SavePoint(desc); break;
                case EntityType.ExtraLife: entity = new ExtraLife(desc); break;
                case EntityType.RockThrower: entity = new RockThrower(desc); break;
                case EntityType.Dynamite: entity = new Dynamite(desc); break;
                case EntityType.Collapse: entity = new Collapse(desc); break;
                case EntityType.Cart: entity = new Cart(desc); break;
                case EntityType.Light: entity = new Light(desc); break;
                case EntityType.LightRay: entity = new LightRay(desc); break;
                case EntityType.PitTile: entity = new PitTile(desc); break;
                case EntityType.Diamond: entity = new Diamond(desc); break;
                case EntityType.CameraMan:
                    // The second miner of a two-player map gets the first one's camera, which
                    // then follows both (Miner's constructor).
                    foreach (Entity e in EntityList)
                    {
                        if (e is CameraMan)
                        {
                            return e;
                        }
                    }
                    entity = new CameraMan(desc);
                    break;
                case EntityType.Steam: entity = new Steam(desc); break;
                case EntityType.GasCloud: entity = new GasCloud(desc); break;
                case EntityType.Beaker: entity = new Beaker(desc); break;
                case EntityType.DynamiteStick: entity = new DynamiteStick(desc); break;
                case EntityType.SpeedUp: entity = new SpeedUp(desc); break;
                case EntityType.Clock: entity = new Clock(desc); break;
                case EntityType.RockBlast: entity = new RockBlast(desc); break;
                default:
                    if (desc.type >= EntityType.Trigger_ExitLevel && desc.type <= EntityType.Trigger_Crumbler)
                    {
                        entity = new Trigger(desc);
                    }
                    break;
            }

            if (entity != null)
            {
                EntityList.Add(entity);
                entity.OnAddToWorld();
            }
            return entity;
        }

        /// <summary>
        /// A rock on tile (x, z) of the given colour; iBehavior is its first behaviour (Rock's
        /// iParam3: 1 falling, 2 kicked, 3 shot). Colour -1: a shot takes NextRockColor and
        /// chooses the next one, any other rock a random colour.
        /// </summary>
        public Entity CreateRock(int x, int z, int color, int iBehavior)
        {
            if (color == -1)
            {
                if (iBehavior == 3 && NextRockColor != -1)
                {
                    color = NextRockColor;
                    FindRockColor();
                }
                else
                {
                    color = Random.Next(8);
                }
            }

            EntityDesc desc = new EntityDesc();
            desc.type = EntityType.Rock;
            desc.x = x;
            desc.y = 0;
            desc.z = z;
            desc.iParam3 = iBehavior;
            desc.iParam4 = color;

            return CreateEntity(desc);
        }

        /// <summary>
        /// Takes the entity out of the world. Its behaviour is left to the caller, as the callers
        /// that need it ended do so themselves.
        /// </summary>
        public void RemoveEntity(Entity e)
        {
            if (EntityList.Remove(e))
            {
                e.OnRemoveFromWorld();
            }
        }

        /// <summary>
        /// Ends every entity's behaviour (so its event handlers go) and takes it out of the world.
        /// Entities that an ending behaviour creates or removes are handled by the same loop.
        /// </summary>
        public void ClearEntities()
        {
            while (EntityList.Count > 0)
            {
                Entity e = EntityList[EntityList.Count - 1];
                EntityList.RemoveAt(EntityList.Count - 1);
                e.SetBehavior(null);
                e.OnRemoveFromWorld();
            }
        }

        #endregion

        #region Rules

        /// <summary>
        /// Three or more rocks of one colour (0-7) side by side, counting the rock that has just
        /// stopped (or rolls through) and the resting rocks joined to it, crumble. The match scores
        /// 100 points a rock times the rocks past two and is reported as a Combo; in battle each
        /// crumbled rock is also reported to the battle triggers, as made by the rock's owner.
        /// </summary>
        public void CheckMatches(Rock rock)
        {
            int color = rock.Color;
            if (color < 0 || color >= 8)
            {
                return;
            }

            List<Rock> match = new List<Rock>();
            FindMatch(rock.Desc.x, rock.Desc.z, color, rock, match);
            foreach (Rock r in match)
            {
                CaveData.SetChecked(r.Desc.x, r.Desc.z, false);
            }

            if (match.Count < 3)
            {
                return;
            }

            int extra = match.Count - 2;
            int points = 100 * match.Count * extra;
            // Bigger matches leave more behind: diamonds, and in survival the power-up items.
            float fDiamondChance = 0.1f * extra;
            float fItemChance = IsSurvivalMode() ? 0.05f * extra : 0.0f;

            foreach (Rock r in match)
            {
                r.OwnerID = rock.OwnerID;
                r.SetBehavior(new Behavior_RockCrumble(r, fDiamondChance, fItemChance));
            }

            if (IsBattleMode())
            {
                foreach (Rock r in match)
                {
                    // fParam1: chance of a collapse on the other side, fParam2: of an item.
                    Event(new BasicEventEntity("RockCrumbledInBattle", r, 0.25f, 0.1f * extra));
                }
            }

            GainPoints(points);
            Event(new BasicEventInt3("Combo", rock.Transform.Position, match.Count, points, color));
        }

        /// <summary>
        /// Flood fill over the four neighbours, marking visited tiles Checked.
        /// </summary>
        private void FindMatch(int x, int z, int color, Rock rock, List<Rock> match)
        {
            if (x < 0 || z < 0 || x >= CaveData.CaveSizeX || z >= CaveData.CaveSizeZ || CaveData.IsChecked(x, z))
            {
                return;
            }

            Rock r = CaveData.GetTile(x, z).entity as Rock;
            if (r == null || r.Color != color || (r != rock && !(r.Behavior is Behavior_RockIdle)))
            {
                return;
            }

            CaveData.SetChecked(x, z, true);
            match.Add(r);

            FindMatch(x + 1, z, color, rock, match);
            FindMatch(x - 1, z, color, rock, match);
            FindMatch(x, z + 1, color, rock, match);
            FindMatch(x, z - 1, color, rock, match);
        }

        /// <summary>
        /// Chooses NextRockColor among the colours of the rocks in the cave, so a shot can make a
        /// match; any colour when there are none.
        /// </summary>
        public void FindRockColor()
        {
            List<int> colors = new List<int>();
            foreach (Entity e in EntityList)
            {
                if (e is Rock && e.Desc.iParam4 >= 0 && e.Desc.iParam4 < 8)
                {
                    colors.Add(e.Desc.iParam4);
                }
            }

            if (colors.Count > 0)
            {
                NextRockColor = colors[Random.Next(colors.Count)];
            }
            else
            {
                NextRockColor = Random.Next(8);
            }
        }

        public void GainPoints(int points)
        {
            saveData.iScore += points;
            if (saveData.iScore > saveData.iBestScore)
            {
                saveData.iBestScore = saveData.iScore;
            }
        }

        /// <summary>
        /// An extra life; the level it was found on is kept in the record.
        /// </summary>
        public void GainLife()
        {
            NumLives++;
            saveData.gainLifeLevel = Level;
        }

        public void MinerRescue()
        {
            NumRescued++;
        }

        /// <summary>
        /// A miner lost in this level; the level's exit adds it to TotalCasualties.
        /// </summary>
        public void AddCasualty()
        {
            NumCasualties++;
        }

        #endregion

        #region Flow

        /// <summary>
        /// Enters the mode's first state, after leaving a state that a quit game left running.
        /// </summary>
        public void StartGame()
        {
            GameState first;
            switch (mode)
            {
                case GameMode.Survival:
                case GameMode.SurvivalCoop:
                    first = new GameState_StartSurvival();
                    break;
                case GameMode.Battle:
                    first = new GameState_StartBattle();
                    break;
                default:
                    first = new GameState_StartLevel();
                    break;
            }

            GameState last = GameState;
            if (last != null)
            {
                last.ExitState(first);
            }

            // A menu may have left the game paused (the options screens pause it and quitting does
            // not unpause).
            Paused = false;
            GameOver = false;
            Timer = 0;
            TimerActive = false;

            GameState = first;
            first.EnterState(last);
        }

        /// <summary>
        /// One step of play: the entities, their collisions, then the state, switching to the
        /// state it returns. Returns true once the game is over.
        /// </summary>
        public bool Update(TimeSpan time, TimeSpan elapsedTime)
        {
            if (Paused)
            {
                return GameOver;
            }

            float fSeconds = (float)elapsedTime.TotalSeconds;

            // Newest first: an entity updates before those it created (a miner before its helmet
            // light and camera, which follow its bones and position). Entities create and remove
            // others as they go: the new ones start next frame, the removed ones stop now.
            Entity[] entities = EntityList.ToArray();
            for (int i = entities.Length - 1; i >= 0; i--)
            {
                if (entities[i].InWorld)
                {
                    entities[i].Update(time, elapsedTime);
                }
            }

            Collider.Update();

            if (GameState != null)
            {
                GameState next = GameState.Update(time, elapsedTime);
                if (next != null)
                {
                    GameState last = GameState;
                    last.ExitState(next);
                    GameState = next;
                    Event(new BasicEvent("DebugMessage", next.GetType().Name));
                    next.EnterState(last);
                }
            }

            // The clocks run only while the player plays, not in the title, tally or result
            // states.
            bool bPlaying = GameState is GameState_Level || GameState is GameState_Survival || GameState is GameState_Battle;
            TimerActive = bPlaying && Timer > 0;
            if (TimerActive)
            {
                Timer = Math.Max(0, Timer - fSeconds);
            }
            if (bPlaying)
            {
                saveData.fTotalPlaytime += fSeconds;
            }

            return GameOver;
        }

        /// <summary>
        /// Loads the current Level's map (Maps/Map%03d.txt, from the content or else the
        /// storage) into CaveData and creates its entities; without such a map there are no more
        /// levels. The second player's miner is left out when only one plays.
        /// </summary>
        public void LoadMap()
        {
            Event(new Event("StartMapLoad"));

            ClearEntities();
            NumRescued = 0;
            NumCasualties = 0;
            NextRockColor = -1;
            Timer = 0;

            // The map header looks its title, subtitle and hint up in this table.
            LoadStrings();

            string strMap = string.Format("Maps/Map{0:D3}.txt", Level);
            CaveData.Load(strMap, true);
            if (CaveData.CaveSizeX == 0 || CaveData.CaveSizeZ == 0)
            {
                Event(new Event("NoMoreLevels"));
                return;
            }
            Event(new BasicEvent("DebugMessage", strMap));

            foreach (EntityDesc desc in CaveData.EntityDesc)
            {
                if (desc.type == EntityType.Miner && desc.iParam1 != 0 && !TwoPlayers)
                {
                    continue;
                }
                CreateEntity(desc);
            }

            Event(new Event("MapLoaded"));
        }

        /// <summary>
        /// Everything a new game starts from, in the given mode.
        /// </summary>
        private void NewRecord(GameMode newMode, int playerSelected, bool bTwoPlayers)
        {
            mode = newMode;
            saveData = new SaveData();
            saveData.iPlayerSelected = playerSelected;
            saveData.bTwoPlayer = bTwoPlayers;
            saveData.currentLevel = saveData.saveLevel;

            CustomLevels = false;
            Paused = false;
            GameOver = false;
            NumDynamite = 0;
            NextRockColor = -1;
            NumRescued = 0;
            NumCasualties = 0;
            Timer = 0;
        }

        /// <summary>
        /// A story game in save slot iSlot (0-2; 4 is the editor's test play). Load then reads the
        /// slot's record.
        /// </summary>
        public void NewGame(int iSlot)
        {
            NewRecord(GameMode.Story, SaveData.PLAYER_SELECTED_DEFAULT, false);
            saveFile = "Game" + String.Format("{0:D}", iSlot) + ".xml";
        }

        public void SurvivalGame(int playerSelected)
        {
            NewRecord(GameMode.Survival, playerSelected, false);
            Level = SURVIVAL_LEVEL;
        }

        public void SurvivalGameCoop(int playerSelected)
        {
            NewRecord(GameMode.SurvivalCoop, playerSelected, true);
            Level = SURVIVAL_LEVEL;
        }

        /// <summary>
        /// A battle; the wins carry on from earlier battles.
        /// </summary>
        public void BattleGame(int playerSelected)
        {
            NewRecord(GameMode.Battle, playerSelected, true);
        }

        public bool IsSurvivalMode()
        {
            return mode == GameMode.Survival || mode == GameMode.SurvivalCoop;
        }

        public bool IsSurvivalModeSinglePlayer()
        {
            return mode == GameMode.Survival;
        }

        public bool IsSurvivalModeMultiplayer()
        {
            return mode == GameMode.SurvivalCoop;
        }

        public bool IsBattleMode()
        {
            return mode == GameMode.Battle;
        }

        public bool IsNotStoryMode()
        {
            return mode != GameMode.Story;
        }

        /// <summary>
        /// After a game over: the lives again, from the level that was lost, with the score
        /// starting over (the best score stays).
        /// </summary>
        public void ContinueGame()
        {
            NumLives = SaveData.NUM_LIVES;
            saveData.iScore = 0;
        }

        /// <summary>
        /// The story is beaten: the slot now offers its levels to choose from (expert mode).
        /// </summary>
        public void PlayerBeatGame()
        {
            saveData.bExpertMode = true;
            Save();
        }

        #endregion

        #region Save slots

        /// <summary>
        /// Reads a save slot's file as the current record; the game goes on from its SaveLevel.
        /// </summary>
        public void Load(string filename)
        {
            saveFile = filename;

            SaveData data = LoadSaveData(filename);
            if (data == null)
            {
                Event(new BasicEvent("StorageProblem", CaveInGame.StringTable[78]));
                return;
            }

            saveData = data;
            Level = SaveLevel;
        }

        /// <summary>
        /// Writes the current record to its slot.
        /// </summary>
        public void Save()
        {
            if (!SaveSaveData(saveFile, saveData))
            {
                Event(new BasicEvent("StorageProblem", CaveInGame.StringTable[78]));
            }
        }

        /// <summary>
        /// A slot's record from the player's storage, or null when there is none (or no storage).
        /// </summary>
        public static SaveData LoadSaveData(string filename)
        {
            if (false == CaveInGame.HasValidPlayerStorage ||
                false == CaveInGame.HasValidPlayerContainer)
            {
                return null;
            }

            StorageContainer storageContainer = CaveInGame.PlayerStorageContainer;
            string path = Path.Combine(storageContainer.Path, filename);

            try
            {
                if (false == File.Exists(path))
                {
                    return null;
                }

                using Stream stream = File.OpenRead(path);

                XmlSerializer serializer = new XmlSerializer(typeof(SaveData));
                SaveData data = (SaveData)serializer.Deserialize(stream);

                stream.Close();

                return data;
            }
            catch
            {
                // A broken file counts as an empty slot.
                return null;
            }
        }

        /// <summary>
        /// Writes a slot's record to the player's storage; false when it could not.
        /// </summary>
        public static bool SaveSaveData(string filename, SaveData data)
        {
            if (false == CaveInGame.HasValidPlayerStorage ||
                false == CaveInGame.HasValidPlayerContainer)
            {
                return false;
            }

            StorageContainer storageContainer = CaveInGame.PlayerStorageContainer;
            string path = Path.Combine(storageContainer.Path, filename);

            try
            {
                using Stream stream = File.Create(path);

                XmlSerializer serializer = new XmlSerializer(typeof(SaveData));
                serializer.Serialize(stream, data);

                stream.Close();

                CaveInGame.CommitPlayerStorageContainer();
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static void DeleteSaveData(string filename)
        {
            if (false == CaveInGame.HasValidPlayerStorage ||
                false == CaveInGame.HasValidPlayerContainer)
            {
                return;
            }

            StorageContainer storageContainer = CaveInGame.PlayerStorageContainer;
            string path = Path.Combine(storageContainer.Path, filename);

            try
            {
                File.Delete(path);

                CaveInGame.CommitPlayerStorageContainer();
            }
            catch
            {
            }
        }

        #endregion
    }
}
