/*
 * Runs survival mode as a cave-in trigger, driven by a table of 40 levels. Each level sets how
 * long it lasts, the rate passed to the inherited SetTimer for dropping random rocks, and a layout
 * of collapse tiles. Update counts the level timer down, except while a touched clock holds it.
 * When the timer runs out, Update advances the level index, capped at the last entry, and calls
 * ChangeLevel, which rebuilds the collapse layout only when the pattern differs. Start registers
 * four game events and End unregisters them; their handlers recolor rocks, stop the clock, kick
 * idle rocks away from a blast and place dynamite.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace CaveIn
{
	public class Behavior_TriggerSurvival : Behavior_TriggerCaveIn
	{
		/// <summary>
		/// Percent chance, tested against Random.Next(100), that OnRocksChangeColor gives all three
		/// color slots the same value.
		/// </summary>
		private const int Chance_Beaker_JackPot = 10;
		private const float DynamiteStick_Radius = 3.0f;
		/// <summary>
		/// Seconds the level timer is frozen after a clock is touched; the same value is passed to
		/// SetTimer at that moment.
		/// </summary>
		private const float ClockStopTime = 20.0f;
		
		/// <summary>
		/// One row of the level table: the seconds the level lasts, the value OnTrigger passes to
		/// SetTimer, and the collapse layout to build.
		/// </summary>
		public class SLevelInfo
		{
			public float fLevelTime;
			public float fDropRate;
			public ECollapsePattern eCollapsePattern;
			
			public SLevelInfo(float fL, float fD, ECollapsePattern eCP)
			{
				fLevelTime = fL;
				fDropRate = fD;
				eCollapsePattern = eCP;
			}
		}
		
		/// <summary>
		/// Collapse layouts built by CreateCollapses over the interior tiles, 1 to size-2 on each
		/// axis. The integer order matters because ChangeLevel picks a random value from a range of
		/// it.
		/// </summary>
		public enum ECollapsePattern
		{
			eCollapse_None,
			eCollapse_Wall_1X,
			eCollapse_Center,
			eCollapse_Cross,
			eCollapse_Diag,
			eCollapse_Dot,
			eCollapse_CenterFour,
			eCollapse_Random,
			/// <summary>
			/// Not a layout itself: ChangeLevel swaps it for a random pattern between
			/// eCollapse_Wall_1X and eCollapse_Random inclusive, so Wall_2X and
			/// Center2X are never picked this way.
			/// </summary>
			eCollapse_RandomCollapseType,
			eCollapse_Wall_2X,
			eCollapse_Center2X,
		}
			
		/// <summary>
		/// The current level's drop rate and remaining seconds. ChangeLevel overwrites both from
		/// the table, and the constructor calls it, so these initial values are replaced.
		/// </summary>
		private float m_fDropRate = 5.0f;
		private float m_fLevelTimer = 60.0f;
		/// <summary>
		/// Set once the first Update has dropped the ten starting rocks.
		/// </summary>
		private bool bInit = false;
		/// <summary>
		/// Total seconds elapsed in this mode, including time while the clock is stopped.
		/// </summary>
		private float m_fTimerSurvival = 0;
		/// <summary>
		/// Index into m_LevelInfo; Update never lets it pass the last entry.
		/// </summary>
		private int m_iLevel = 0;

		private Random rand = new Random();
		/// <summary>
		/// Seconds left of a clock stop; while this is positive, the level timer does not run.
		/// </summary>
		private float m_fClockTime = 0;
		/// <summary>
		/// The layout currently built. It starts at None, so a first level of None builds nothing,
		/// and ChangeLevel compares against it to skip rebuilding an unchanged layout.
		/// </summary>
		private ECollapsePattern m_eCollapsePattern = ECollapsePattern.eCollapse_None;
		
		List<SLevelInfo>	m_LevelInfo;
		/// <summary>
		/// Descriptions of the Trigger_Collapse entities placed by the current layout, kept so the
		/// next rebuild can find them by tile and remove them. The Trigger_Danger entities created
		/// alongside them are not recorded here.
		/// </summary>
		List<EntityDesc> m_CollapseEntities;
		
		public Behavior_TriggerSurvival(Entity e) : base(e)
		{
			m_LevelInfo = new List<SLevelInfo>();
			m_CollapseEntities = new List<EntityDesc>();
			
			// Forty levels in three bands. Ten last 30 seconds, with the drop rate falling by 0.1
			// per level from 4.0. Ten last 60 seconds, from 3.0 to 2.1. Twenty last 90 seconds,
			// from 2.0 down to 1.0, all with random layouts.
			m_LevelInfo.Add(new SLevelInfo(30, 4.0f, ECollapsePattern.eCollapse_None));
			m_LevelInfo.Add(new SLevelInfo(30, 3.9f, ECollapsePattern.eCollapse_Dot));
			m_LevelInfo.Add(new SLevelInfo(30, 3.8f, ECollapsePattern.eCollapse_None));
			m_LevelInfo.Add(new SLevelInfo(30, 3.7f, ECollapsePattern.eCollapse_CenterFour));
			m_LevelInfo.Add(new SLevelInfo(30, 3.6f, ECollapsePattern.eCollapse_None));
			m_LevelInfo.Add(new SLevelInfo(30, 3.5f, ECollapsePattern.eCollapse_RandomCollapseType));
			m_LevelInfo.Add(new SLevelInfo(30, 3.4f, ECollapsePattern.eCollapse_None));
			m_LevelInfo.Add(new SLevelInfo(30, 3.3f, ECollapsePattern.eCollapse_Cross));
			m_LevelInfo.Add(new SLevelInfo(30, 3.2f, ECollapsePattern.eCollapse_None));
			m_LevelInfo.Add(new SLevelInfo(30, 3.1f, ECollapsePattern.eCollapse_Random));
			
			m_LevelInfo.Add(new SLevelInfo(60, 3.0f, ECollapsePattern.eCollapse_Random));
			m_LevelInfo.Add(new SLevelInfo(60, 2.9f, ECollapsePattern.eCollapse_Random));
			m_LevelInfo.Add(new SLevelInfo(60, 2.8f, ECollapsePattern.eCollapse_RandomCollapseType));
			m_LevelInfo.Add(new SLevelInfo(60, 2.7f, ECollapsePattern.eCollapse_Random));
			m_LevelInfo.Add(new SLevelInfo(60, 2.6f, ECollapsePattern.eCollapse_RandomCollapseType));
			m_LevelInfo.Add(new SLevelInfo(60, 2.5f, ECollapsePattern.eCollapse_Random));
			m_LevelInfo.Add(new SLevelInfo(60, 2.4f, ECollapsePattern.eCollapse_RandomCollapseType));
			m_LevelInfo.Add(new SLevelInfo(60, 2.3f, ECollapsePattern.eCollapse_Random));
			m_LevelInfo.Add(new SLevelInfo(60, 2.2f, ECollapsePattern.eCollapse_RandomCollapseType));
			m_LevelInfo.Add(new SLevelInfo(60, 2.1f, ECollapsePattern.eCollapse_Random));
			
			m_LevelInfo.Add(new SLevelInfo(90, 2.0f, ECollapsePattern.eCollapse_RandomCollapseType));
			m_LevelInfo.Add(new SLevelInfo(90, 1.95f, ECollapsePattern.eCollapse_RandomCollapseType));
			m_LevelInfo.Add(new SLevelInfo(90, 1.9f, ECollapsePattern.eCollapse_RandomCollapseType));
			m_LevelInfo.Add(new SLevelInfo(90, 1.85f, ECollapsePattern.eCollapse_RandomCollapseType));
			m_LevelInfo.Add(new SLevelInfo(90, 1.8f, ECollapsePattern.eCollapse_RandomCollapseType));
			m_LevelInfo.Add(new SLevelInfo(90, 1.75f, ECollapsePattern.eCollapse_RandomCollapseType));
			m_LevelInfo.Add(new SLevelInfo(90, 1.7f, ECollapsePattern.eCollapse_RandomCollapseType));
			m_LevelInfo.Add(new SLevelInfo(90, 1.65f, ECollapsePattern.eCollapse_RandomCollapseType));
			m_LevelInfo.Add(new SLevelInfo(90, 1.6f, ECollapsePattern.eCollapse_RandomCollapseType));
			m_LevelInfo.Add(new SLevelInfo(90, 1.55f, ECollapsePattern.eCollapse_RandomCollapseType));
			m_LevelInfo.Add(new SLevelInfo(90, 1.5f, ECollapsePattern.eCollapse_RandomCollapseType));
			m_LevelInfo.Add(new SLevelInfo(90, 1.45f, ECollapsePattern.eCollapse_RandomCollapseType));
			m_LevelInfo.Add(new SLevelInfo(90, 1.4f, ECollapsePattern.eCollapse_RandomCollapseType));
			m_LevelInfo.Add(new SLevelInfo(90, 1.35f, ECollapsePattern.eCollapse_RandomCollapseType));
			m_LevelInfo.Add(new SLevelInfo(90, 1.3f, ECollapsePattern.eCollapse_RandomCollapseType));
			m_LevelInfo.Add(new SLevelInfo(90, 1.25f, ECollapsePattern.eCollapse_RandomCollapseType));
			m_LevelInfo.Add(new SLevelInfo(90, 1.2f, ECollapsePattern.eCollapse_RandomCollapseType));
			m_LevelInfo.Add(new SLevelInfo(90, 1.15f, ECollapsePattern.eCollapse_RandomCollapseType));
			m_LevelInfo.Add(new SLevelInfo(90, 1.1f, ECollapsePattern.eCollapse_RandomCollapseType));
			m_LevelInfo.Add(new SLevelInfo(90, 1.0f, ECollapsePattern.eCollapse_RandomCollapseType));
			
			// Applies level 0 immediately, so the timer, drop rate and layout are set before the
			// first Update.
			ChangeLevel();
		}

		public override void Update(TimeSpan time, TimeSpan elapsedTime)
		{
			float fElapsedTime = (float)elapsedTime.TotalSeconds;
			
			// The opening rocks are dropped on the first Update rather than in the constructor,
			// and each is switched straight to Behavior_RockIdle.
			if (!bInit)
			{
				for (int i = 0; i < 10; i++)
				{
					Rock rock = DropRandomRock() as Rock;
					rock.SetBehavior(new Behavior_RockIdle(rock));
				}
				bInit = true;
			}
			
			base.Update(time, elapsedTime);
			
			m_fTimerSurvival += (float)elapsedTime.TotalSeconds;
			
			// A touched clock freezes the level countdown: the clock time drains first, and
			// m_fLevelTimer resumes only once it reaches zero or below.
			if (m_fClockTime > 0)
			{
				m_fClockTime -= fElapsedTime;
			}
			else
			{
				m_fLevelTimer -= fElapsedTime;
				
				if (m_fLevelTimer <= 0)
				{
					
					// At the last table entry, index 39, the index stays put. ChangeLevel then
					// reapplies that entry every 90 seconds and rolls a new random layout each
					// time.
					if (m_iLevel < m_LevelInfo.Count - 1)
					{
						m_iLevel++;
					}
					
					ChangeLevel();
				}
			}
			
			// Published every frame, so while the clock is stopped the shown time stays constant.
			CaveInGame.GameData.Timer = m_fLevelTimer;
		}
		
		~Behavior_TriggerSurvival()
		{}

		public override void Start(Behavior lastBehavior)
		{
			// Random.Next(8) yields a value from 0 to 7.
			CaveInGame.GameData.NextRockColor = CaveInGame.GameData.Random.Next(8);
			// The handlers are hooked before the base start, and End removes the same four event
			// names.
			CaveInGame.GameData.RegisterEvent("RocksChangeColors", new EventHandler(OnRocksChangeColor));
			CaveInGame.GameData.RegisterEvent("ClockTouched", new EventHandler(OnClockTouched));
			CaveInGame.GameData.RegisterEvent("RockBlastTouched", new EventHandler(OnRockBlastTouched));
			CaveInGame.GameData.RegisterEvent("PlaceDynamite", new EventHandler(OnPlaceDynamite));
			base.Start(lastBehavior);
		}

		public override void End(Behavior nextBehavior)
		{
			CaveInGame.GameData.UnregisterEvent("RocksChangeColors", new EventHandler(OnRocksChangeColor));
			CaveInGame.GameData.UnregisterEvent("ClockTouched", new EventHandler(OnClockTouched));
			CaveInGame.GameData.UnregisterEvent("RockBlastTouched", new EventHandler(OnRockBlastTouched));
			CaveInGame.GameData.UnregisterEvent("PlaceDynamite", new EventHandler(OnPlaceDynamite));
			base.End(nextBehavior);
		}

		/// <summary>
		/// Called by the base trigger; passes the current level's drop rate to SetTimer, then drops
		/// one random rock.
		/// </summary>
		public override void OnTrigger()
		{
			SetTimer(m_fDropRate);
			DropRandomRock();
		}
	
		private void ChangeLevel()
		{
			// m_iLevel must be a valid index; the cap in Update keeps it within the table's 40
			// entries.
			SLevelInfo level = m_LevelInfo[m_iLevel];
			
			m_fLevelTimer = level.fLevelTime;
			m_fDropRate = level.fDropRate;
			
			ECollapsePattern pattern = level.eCollapsePattern;
			
			if (pattern == ECollapsePattern.eCollapse_RandomCollapseType)
			{
				pattern = (ECollapsePattern)CaveInGame.GameData.Random.Next((int)ECollapsePattern.eCollapse_Wall_1X, (int)ECollapsePattern.eCollapse_RandomCollapseType);
			}
			
			// A level with the same pattern keeps the existing collapses untouched, including
			// random ones, instead of rerolling them.
			if (m_eCollapsePattern != pattern)
			{
				m_eCollapsePattern = pattern;
				CreateCollapses();
			}
			
			// Every level change shakes the camera, even when the layout is unchanged.
			Event camShake = new Event("CameraShake");
			CaveInGame.GameData.Event(camShake);

			// The first test excludes index 0, since 0 % 5 is also 0. Music therefore changes at
			// indices 5, 10, 15, 20, 25, 30 and 35.
			if (m_iLevel > 1 && (m_iLevel % 5 == 0))
			{
				Event music = new Event("ChangeMusic");
				CaveInGame.GameData.Event(music);
			}
		}
		
		/// <summary>
		/// Places one collapse at tile (CX, CZ) and records its description for later removal. It
		/// then places a Trigger_Danger on the same tile with its own parameters.
		/// </summary>
		private void CreateCollapses(int CX, int CZ)
		{
			EntityDesc CollapseDesc = new EntityDesc();

			CollapseDesc.x = CX;
			CollapseDesc.y = 0;
			CollapseDesc.z = CZ;
			CollapseDesc.type = EntityType.Trigger_Collapse;
			CollapseDesc.fParam1 = 3.0f;
			CollapseDesc.iParam2 = 0;
			CollapseDesc.iParam3 = 1;
			m_CollapseEntities.Add(CollapseDesc);
			CaveInGame.GameData.CreateEntity(CollapseDesc);

			EntityDesc DangerDesc = new EntityDesc();
			
			DangerDesc.x = CX;
			DangerDesc.y = 0;
			DangerDesc.z = CZ;
			DangerDesc.iParam2 = 1;
			DangerDesc.fParam1 = 8.0f * 9.0f;
			DangerDesc.fParam3 = 3.0f;
			DangerDesc.type = EntityType.Trigger_Danger;
			CaveInGame.GameData.CreateEntity(DangerDesc);
		}
		
		/// <summary>
		/// Tears down the previous layout, then builds the one named by m_eCollapsePattern; a None
		/// pattern leaves the cave with no collapses.
		/// </summary>
		private void CreateCollapses()
		{
			// Remove any existing collapses
			while (m_CollapseEntities.Count > 0)
			{
				// Removal works by tile lookup: only a Collapse entity found on a recorded tile is
				// removed, and the record is dropped either way.
				CaveTile tile = CaveInGame.GameData.CaveData.GetTile(m_CollapseEntities[0].x, m_CollapseEntities[0].z);

				if (tile != null && tile.entity != null && tile.entity is Collapse)
				{
					CaveInGame.GameData.RemoveEntity(tile.entity);
				}

				m_CollapseEntities.RemoveAt(0);
			}

			switch (m_eCollapsePattern)
			{
			case ECollapsePattern.eCollapse_None:
				return;
			case ECollapsePattern.eCollapse_Wall_1X:
				// A ring one tile in from the edge. With CaveSizeX and CaveSizeZ of 11, the loops
				// cover 1 to 9, and every tile with x or z equal to 1 or 9 gets a collapse, 32
				// tiles in all.
				for (int x = 1; x < CaveInGame.GameData.CaveData.CaveSizeX - 1; x++)
					for (int z = 1; z < CaveInGame.GameData.CaveData.CaveSizeZ - 1; z++)
						if (z == 1 || z == CaveInGame.GameData.CaveData.CaveSizeZ - 2 || x == 1 || x == CaveInGame.GameData.CaveData.CaveSizeX - 2)
							CreateCollapses(x, z);
				return;
				
			case ECollapsePattern.eCollapse_Wall_2X:
				// Like Wall_1X but two tiles thick. With size 11 that is every tile with x or z of
				// 1, 2, 8 or 9, 56 tiles in all.
				for (int x = 1; x < CaveInGame.GameData.CaveData.CaveSizeX - 1; x++)
					for (int z = 1; z < CaveInGame.GameData.CaveData.CaveSizeZ - 1; z++)
						if (z <= 2 || z >= CaveInGame.GameData.CaveData.CaveSizeZ - 3 || x <= 2 || x >= CaveInGame.GameData.CaveData.CaveSizeX - 3)
							CreateCollapses(x, z);
				return;
			
			case ECollapsePattern.eCollapse_Center:
			{
				// A 3 by 3 block around the integer center; size 11 gives center 5 and tiles 4 to
				// 6 on each axis.
				int iCenterX = CaveInGame.GameData.CaveData.CaveSizeX/2;
				int iCenterZ = CaveInGame.GameData.CaveData.CaveSizeZ/2;

				for (int x = 1; x < CaveInGame.GameData.CaveData.CaveSizeX - 1; x++)
					for (int z = 1; z < CaveInGame.GameData.CaveData.CaveSizeZ - 1; z++)
						if ((z >= iCenterZ - 1 && z <= iCenterZ + 1) && (x >= iCenterX - 1 && x <= iCenterX + 1))
							CreateCollapses(x, z);
				return;
			}
			
			case ECollapsePattern.eCollapse_Center2X:
			{
				// A 5 by 5 block, the center plus or minus 2 on each axis.
				int iCenterX = CaveInGame.GameData.CaveData.CaveSizeX/2;
				int iCenterZ = CaveInGame.GameData.CaveData.CaveSizeZ/2;

				for (int x = 1; x < CaveInGame.GameData.CaveData.CaveSizeX - 1; x++)
					for (int z = 1; z < CaveInGame.GameData.CaveData.CaveSizeZ - 1; z++)
						if ((z >= iCenterZ - 2 && z <= iCenterZ + 2) && (x >= iCenterX - 2 && x <= iCenterX + 2))
							CreateCollapses(x, z);
				return;
			}
			
			case ECollapsePattern.eCollapse_Cross:
			{
				// A plus sign through the center, each arm reaching 3 tiles out: 7 tiles per line,
				// 13 in all since the center is shared.
				int iCenterX = CaveInGame.GameData.CaveData.CaveSizeX/2;
				int iCenterZ = CaveInGame.GameData.CaveData.CaveSizeZ/2;
				
				for (int x = 1; x < CaveInGame.GameData.CaveData.CaveSizeX - 1; x++)
					for (int z = 1; z < CaveInGame.GameData.CaveData.CaveSizeZ - 1; z++)
						if (((z >= iCenterZ - 3 && z <= iCenterZ + 3) && x == iCenterX) ||
							((x >= iCenterX - 3 && x <= iCenterX + 3) && z == iCenterZ))
							CreateCollapses(x, z);
				return;
			}
			
			case ECollapsePattern.eCollapse_Diag:
			{
				// Both diagonals of the cave, minus a 5 by 5 square around the center. With size
				// 11 the center is 5 and rows and columns 3 to 7 are excluded. That leaves (1,1),
				// (2,2), (8,8), (9,9) and (1,9), (2,8), (8,2), (9,1).
				int iCenterX = CaveInGame.GameData.CaveData.CaveSizeX/2;
				int iCenterZ = CaveInGame.GameData.CaveData.CaveSizeZ/2;
				
				for (int x = 1; x < CaveInGame.GameData.CaveData.CaveSizeX - 1; x++)
					for (int z = 1; z < CaveInGame.GameData.CaveData.CaveSizeZ - 1; z++)
						if ((z < iCenterZ - 2 || z > iCenterZ + 2) &&
							(x < iCenterX - 2 || x > iCenterX + 2) &&
							(x == z || z == CaveInGame.GameData.CaveData.CaveSizeX - 1 - x || x == CaveInGame.GameData.CaveData.CaveSizeZ - 1 - z))
								CreateCollapses(x, z);
				return;
			}
			case ECollapsePattern.eCollapse_Dot:
				// A single collapse on the center tile; the loops match only that one tile.
				for (int x = 1; x < CaveInGame.GameData.CaveData.CaveSizeX - 1; x++)
					for (int z = 1; z < CaveInGame.GameData.CaveData.CaveSizeZ - 1; z++)
						if (x == CaveInGame.GameData.CaveData.CaveSizeX /2 && z == CaveInGame.GameData.CaveData.CaveSizeZ /2)
							CreateCollapses(x, z);
				return;
			// Makes ten random draws over the interior. A draw is skipped if its tile already
			// holds a Collapse or was picked earlier in this pass, so fewer than ten collapses may
			// appear.
			case ECollapsePattern.eCollapse_Random:
			case ECollapsePattern.eCollapse_RandomCollapseType:
			{
				// Create up to 10 random collapses
				List<CaveTile> listCollapseTile = new List<CaveTile>(10);
				for (int i = 0; i < 10; i++)
				{
					int x = CaveInGame.GameData.Random.Next(1,CaveInGame.GameData.CaveData.CaveSizeX - 1);
					int z = CaveInGame.GameData.Random.Next(1,CaveInGame.GameData.CaveData.CaveSizeZ - 1);
					
					// Only create if the tile holds no collapse yet
					CaveTile tile = CaveInGame.GameData.CaveData.GetTile(x,z);
					if (tile != null && (tile.entity == null || !(tile.entity is Collapse)))
					{
						if (listCollapseTile.Contains(tile) == false)
						{
							listCollapseTile.Add(tile);
							CreateCollapses(x,z);
						}
					}
				}
				listCollapseTile.Clear();

				return;
			}
			case ECollapsePattern.eCollapse_CenterFour:
				// Four single tiles at the corners of a square offset 2 from the center; size 11
				// gives (3,3), (7,3), (3,7) and (7,7).
				for (int x = 1; x < CaveInGame.GameData.CaveData.CaveSizeX - 1; x++)
					for (int z = 1; z < CaveInGame.GameData.CaveData.CaveSizeZ - 1; z++)
						if ((x == CaveInGame.GameData.CaveData.CaveSizeX /2 -2 && z == CaveInGame.GameData.CaveData.CaveSizeZ /2 -2)||
							(x == CaveInGame.GameData.CaveData.CaveSizeX /2 +2 && z == CaveInGame.GameData.CaveData.CaveSizeZ /2 -2) ||
							(x == CaveInGame.GameData.CaveData.CaveSizeX /2 -2 && z == CaveInGame.GameData.CaveData.CaveSizeZ /2 +2) ||
							(x == CaveInGame.GameData.CaveData.CaveSizeX /2 +2 && z == CaveInGame.GameData.CaveData.CaveSizeZ /2 +2))
							CreateCollapses(x,z);
				return;
			}
		}
 		
		/// <summary>
		/// Picks a base color from 0 to 7, then fills two more slots. With a 10 percent chance both
		/// equal the base; otherwise they are the next two values modulo 7. A base of 6 gives 6, 0,
		/// 1, and a base of 7 gives 7, 1, 2.
		/// </summary>
		void OnRocksChangeColor(Event ev)
		{
			int []color = new int[3];
			color[0] = CaveInGame.GameData.Random.Next(8);

			if (CaveInGame.GameData.Random.Next(100) < Chance_Beaker_JackPot)
			{
				color[1] = color[2] = color[0];
			}
			else
			{
				color[1] = (color[0]+1) % 7;
				color[2] = (color[1]+1) % 7;
			}
			
			// Only rocks whose iParam4 is below RockType.Mineral are recolored. Each takes one of
			// the three slots at random and raises a RockChangedColor event at its position.
			foreach (Entity e in CaveInGame.GameData.EntityList)
			{
				if (e is Rock && e.Desc.iParam4 < (int)RockType.Mineral)
				{
					e.Desc.iParam4 = color[CaveInGame.GameData.Random.Next(3)];
					
					BasicEvent newEvent = new BasicEvent("RockChangedColor", e.Transform.Position, "");
					CaveInGame.GameData.Event(newEvent);
				}
			}
		}

		/// <summary>
		/// Freezes the level countdown for 20 seconds and passes the same value to the inherited
		/// SetTimer.
		/// </summary>
		void OnClockTouched(Event ev)
		{
			m_fClockTime = Behavior_TriggerSurvival.ClockStopTime;
			SetTimer(Behavior_TriggerSurvival.ClockStopTime);
		}
		
		void OnRockBlastTouched(Event ev)
		{
			// The event must be a BasicEvent; its Position is the blast origin.
			BasicEvent blastEvent = (BasicEvent)ev;
			
			Vector3 vDir;
				
			foreach (Entity e in CaveInGame.GameData.EntityList)
			{
				// Only idle rocks are affected. Each is kicked along the horizontal direction from
				// the blast to the rock, with Y cleared before normalizing so the push stays flat,
				// and its OwnerID is reset to 0.
				if (e is Rock && e.Behavior is Behavior_RockIdle)
				{
					Rock r = e as Rock;

					vDir = r.Transform.Position - blastEvent.Position;
					vDir.Y = 0;
					vDir.Normalize();
						
					r.OwnerID = 0;
					r.SetBehavior(new Behavior_RockKicked(r, vDir));
				}
			}
		}

		/// <summary>
		/// Switches every idle rock to Behavior_RockCrumble with the arguments 1.0 and 0.
		/// </summary>
		void OnRockCrystalizeTouched(Event ev)
		{
			foreach (Entity e in CaveInGame.GameData.EntityList)
			{
				if (e is Rock && e.Behavior is Behavior_RockIdle)
				{
					Rock r = e as Rock;
						
					r.SetBehavior(new Behavior_RockCrumble(r, 1.0f, 0));
				}
			}
		}
		
		/// <summary>
		/// Converts the event's world position to tile coordinates through GetTilePosition's ref
		/// parameters. It then creates a DynamiteStick on that tile at height 0, with iParam4 set
		/// to 1.
		/// </summary>
		void OnPlaceDynamite(Event ev)
		{
			BasicEvent dynamiteEvent = ev as BasicEvent;
			
			EntityDesc desc = new EntityDesc();
			desc.type = EntityType.DynamiteStick;
			CaveInGame.GameData.CaveData.GetTilePosition(ref desc.x, ref desc.z, dynamiteEvent.Position);
			desc.y = 0;
			desc.fParam1 = 0;
			desc.fParam2 = 0;
			desc.fParam3 = 0;
			desc.iParam4 = 1;
			CaveInGame.GameData.CreateEntity(desc);
		}
	}
}
