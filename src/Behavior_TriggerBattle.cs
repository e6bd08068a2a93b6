/*
 * Runs a battle-mode rock-dropping trigger. On its first Update it seeds the cave with ten idle
 * rocks. After that, each timer trigger drops one rock inside the trigger's own area, and the drop
 * interval shrinks every minute down to 2 s. Start and End register and unregister handlers for
 * game events; these recolor rocks, place dynamite, and turn crumbled rocks of another owner into
 * items, temporary collapses or fresh drops. Rock color is chosen ahead of time through the shared
 * NextRockColor, which each successful drop uses and then rerolls.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace CaveIn
{
    public class Behavior_TriggerBattle : Behavior_TriggerCaveIn
    {
        private Random rand = new Random();
        private const int Chance_Beaker_JackPot = 10;
        private bool bInit = false;
        private const float DynamiteStick_Radius = 3.0f;
        private const float ClockStopTime = 20.0f;
        
        /// <summary>
        /// Seconds left until the next drop-rate step; reset to 60 each time it runs out.
        /// </summary>
        private float m_fSpeedUpTimer = 60.0f;
        /// <summary>
        /// Interval in seconds that OnTrigger passes to SetTimer; Update lowers it, never below 2.
        /// </summary>
        private float m_fDropRate = 5.0f;

        /// <summary>
        /// Descriptors of collapse triggers created with bTemp false, kept so RemoveCollapses can
        /// find their tiles again.
        /// </summary>
        private List<EntityDesc> m_CollapseEntities = null;

        public Behavior_TriggerBattle(Entity e)
            : base(e)
        {
            m_CollapseEntities = new List<EntityDesc>();

            TimerActive = true;

            CaveInGame.GameData.Event(new Event("NoMiniMap"));

            // The owner comes from the descriptor's iParam4. OnRockCrumbledInBattle compares rock
            // owners against it, and the base class's drop methods also read iParam4.
            Entity.OwnerID = Entity.Desc.iParam4;
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            // start the battle with a few rocks
            if (!bInit)
            {
                // Seeds the field once with Chance_Beaker_JackPot (10) rocks. The explicit base
                // call reaches the base class's DropRandomRock, which picks its tile through
                // GetFreeTile(bool), rather than this class's version limited to the trigger's
                // area.
                for (int i = 0; i < Chance_Beaker_JackPot; ++i)
                {
                    Rock r = base.DropRandomRock() as Rock;
                    r.SetBehavior(new Behavior_RockIdle(r));
                }
                bInit = true;
            }

            base.Update(time, elapsedTime);

            // Every 60 s the drop interval shortens by 0.5 s while it is above 2. 5.0 falls to
            // 4.5, 4.0 and so on, and reaches 2.0 after six steps, about six minutes in. It stays
            // there because 2 > 2 is false.
            m_fSpeedUpTimer -= (float)elapsedTime.TotalSeconds;

            if (m_fSpeedUpTimer <= 0.0f)
            {
                m_fSpeedUpTimer = 60.0f;

                if (m_fDropRate > 2)
                {
                    m_fDropRate -= 0.5f;
                }
            }
        }

        ~Behavior_TriggerBattle()
        {
        }

        public override void Start(Behavior lastBehavior)
        {
            // Picks the color the first drop will use (0 to 7) before the handlers go live and
            // before the base start runs.
            CaveInGame.GameData.NextRockColor =
                CaveInGame.GameData.Random.Next(8);

            CaveInGame.GameData.RegisterEvent("RocksChangeColors", new EventHandler(OnRocksChangeColor));
            CaveInGame.GameData.RegisterEvent("ClockTouched", new EventHandler(OnClockTouched));
            CaveInGame.GameData.RegisterEvent("RockBlastTouched", new EventHandler(OnRockBlastTouched));
            CaveInGame.GameData.RegisterEvent("PlaceDynamite", new EventHandler(OnPlaceDynamite));
            CaveInGame.GameData.RegisterEvent("Combo", new EventHandler(OnCombo));
            CaveInGame.GameData.RegisterEvent("PlayEnded", new EventHandler(OnPlayEnded));
            CaveInGame.GameData.RegisterEvent("RockCrumbledInBattle", new EventHandler(OnRockCrumbledInBattle));
            

            base.Start(lastBehavior);
        }
        public override void End(Behavior nextBehavior)
        {
            // Undoes each registration made in Start, passing a new delegate for the same method
            // and instance.
            CaveInGame.GameData.UnregisterEvent("RocksChangeColors", new EventHandler(OnRocksChangeColor));
            CaveInGame.GameData.UnregisterEvent("ClockTouched", new EventHandler(OnClockTouched));

            CaveInGame.GameData.UnregisterEvent("RockBlastTouched", new EventHandler(OnRockBlastTouched));
            CaveInGame.GameData.UnregisterEvent("PlaceDynamite", new EventHandler(OnPlaceDynamite));
            CaveInGame.GameData.UnregisterEvent("Combo", new EventHandler(OnCombo));
            CaveInGame.GameData.UnregisterEvent("PlayEnded", new EventHandler(OnPlayEnded));
            CaveInGame.GameData.UnregisterEvent("RockCrumbledInBattle", new EventHandler(OnRockCrumbledInBattle));

            base.End(nextBehavior);
        }
       public override void OnTrigger()
       {
            // Replaces the base cave-in trigger entirely: it re-arms the timer with the current,
            // shrinking interval and drops one rock.
            SetTimer(m_fDropRate);
            DropRandomRock();
        }
        /// <summary>
        /// Hides the base DropRandomRock, searching for a free tile around the trigger's x, z using
        /// iParam1 and iParam2. The rock takes NextRockColor, and the color is rerolled only after
        /// a rock was created, so a failed search keeps the pending color. Returns null when no
        /// free tile is found.
        /// </summary>
        protected Entity DropRandomRock()
        {
            Entity entity = null;

            CaveTile tile = CaveInGame.GameData.CaveData.GetFreeTile(
                Entity.Desc.x,
                Entity.Desc.z, Entity.Desc.iParam1, Entity.Desc.iParam2);

            if (tile != null)
            {
                entity = CaveInGame.GameData.CreateRock(tile.tileX,
                    tile.tileZ, CaveInGame.GameData.NextRockColor, 1);

                CaveInGame.GameData.CaveData.ValidateCaveData();

                CaveInGame.GameData.NextRockColor =
                    CaveInGame.GameData.Random.Next(8);
            }
            return entity;
        }

        private void CreateCollapse(int CX, int CZ, bool bTemp)
        {
            // Builds two entities on the same tile: a collapse trigger with the dynamite radius
            // and a danger marker with that radius. Only a non-temporary collapse is remembered in
            // m_CollapseEntities; a temporary one sets iParam3 to 2 and is not tracked.
            EntityDesc ed1 = new EntityDesc();

            ed1.x = CX;
            ed1.y = 0.0;
            ed1.z = CZ;
            ed1.type = EntityType.Trigger_Collapse;
            ed1.fParam1 = DynamiteStick_Radius;//radius
            ed1.iParam2 = 0;//player 1
            ed1.iParam3 = 1;//battle mode
            if (bTemp == true)
            {
                ed1.iParam3 = 2;//temporary battle mode
            }
            else
            {
                m_CollapseEntities.Add(ed1);
            }
            CaveInGame.GameData.CreateEntity(ed1);

            EntityDesc ed2 = new EntityDesc();
            ed2.x = CX;
            ed2.y = 0.0;
            ed2.z = CZ;
            ed2.iParam2 = 1;//player 2
            ed2.fParam1 = 72.0f;
            ed2.fParam3 = DynamiteStick_Radius;//radius
            ed2.type = EntityType.Trigger_Danger;
            CaveInGame.GameData.CreateEntity(ed2);

        }
        private void RemoveCollapses()
        {
            //remove collapse entities
            while (m_CollapseEntities.Count > 0)
            {
                // Always works on the head of the list and drops that entry whatever it finds. The
                // entity on the recorded tile is removed only when it is a Collapse; a tile now
                // holding something else, or nothing, is just skipped.
                CaveTile ct = CaveInGame.GameData.CaveData.GetTile(m_CollapseEntities[0].x, m_CollapseEntities[0].z);
                if (ct != null)
                {
                    if (ct.entity != null)
                    {
                        if (ct.entity is Collapse)
                        {
                            CaveInGame.GameData.RemoveEntity(ct.entity);
                        }
                    }
                }
                m_CollapseEntities.RemoveAt(0);
            }
        }
        internal void CreateBattleItem(Vector3 pos)
        {
            EntityDesc ed = new EntityDesc();

            // This gives a Beaker, DynamiteStick or SpeedUp, since the upper bound (Clock) is
            // excluded.
            ed.type = (EntityType)CaveInGame.GameData.Random.Next((int)EntityType.Beaker, (int)EntityType.Clock);

            // Converts the world position into tile coordinates written into ed.x and ed.z.
            CaveInGame.GameData.CaveData.GetTilePosition(ref ed.x, ref ed.z, pos);

            ed.y = 0.0f;
            ed.fParam1 = ed.fParam2 = ed.fParam3 = 0.0f;
            ed.fParam4 = -1.0f;

            CaveInGame.GameData.CreateEntity(ed);
        }
        private void OnPlayEnded(Event ev)
        {
            // Clears the TimerActive flag that the constructor turned on.
            TimerActive = false;
        }
        private void OnRocksChangeColor(Event ev)
        {
            //generate 3 different colors
            int[] colors = new int[3];

            // The first color is 0 to 7; Next(100) < 10 then gives the jackpot 10 times in 100.
            colors[0] = CaveInGame.GameData.Random.Next(8);
            //check to see if you can get the beaker

            if (CaveInGame.GameData.Random.Next(100) < Chance_Beaker_JackPot)
            {
                colors[1] = colors[2] = colors[0];
            }
            else
            {
                // Each further color is the previous plus one modulo 7. A first color of 3 gives
                // 3, 4, 5; 6 gives 6, 0, 1; 7 gives 7, 1, 2.
                colors[1] = (colors[0] + 1) % 7;
                colors[2] = (colors[1] + 1) % 7;
            }
            foreach(Entity e in CaveInGame.GameData.EntityList)
            {
                // Only rocks whose iParam4 is below RockType.Mineral are recolored. Each picks one
                // of the three colors independently and announces the change with a
                // RockChangedColor event at its position.
                if(e is Rock && e.Desc.iParam4 < (int)RockType.Mineral)
                {
                    e.Desc.iParam4 = colors[CaveInGame.GameData.Random.Next(3)];
                    BasicEvent ev1 =
                        new BasicEvent("RockChangedColor", e.Transform.Position, "");

                    CaveInGame.GameData.Event(ev1);

                }
            }
            return;
        }
        private void OnClockTouched(Event ev)
        {
            return;
        }
        private void OnRockBlastTouched(Event ev)
        {
            return;
        }
        private void OnRockCrystalizeTouched(Event ev)
        {
            foreach (Entity entity in CaveInGame.GameData.EntityList)
            {
                if (entity is Rock && entity.Behavior is Behavior_RockIdle)
                {
                    Rock rock = entity as Rock;
                    rock.SetBehavior(new Behavior_RockCrumble(rock, 1.0f, 0.0f));
                }
            }
        }
        private void OnPlaceDynamite(Event ev)
        {
            // Expects a BasicEvent; its Position, snapped to a tile, is where the stick is placed.
            BasicEvent e = ev as BasicEvent;

            EntityDesc ed = new EntityDesc();

            ed.type = EntityType.DynamiteStick;

            CaveInGame.GameData.CaveData.GetTilePosition(ref ed.x, ref ed.z,
                e.Position);

            ed.y = 0.0f;
            ed.fParam1 = ed.fParam2 = ed.fParam3 = 0.0f;

            ed.iParam4 = 1;

            CaveInGame.GameData.CreateEntity(ed);
        }
        private void OnCombo(Event e)
        {
        }
        private void OnRockCrumbledInBattle(Event e)
        {
            // Direct cast: any event other than a BasicEventEntity throws InvalidCastException
            // here. Crumbles of rocks with this trigger's own owner are ignored.
            BasicEventEntity be = (BasicEventEntity)e;
            if(be.Entity.OwnerID != Entity.OwnerID)
            {
                // The rolls are chained: fParam2 is the item chance, fParam1 is tried only after
                // that roll fails, and anything left drops a rock. With fParam2 0.2 and fParam1
                // 0.5 this gives 20% item, 0.8 × 0.5 = 40% collapse and 40% rock. A value of 1 or
                // more always succeeds since NextDouble stays below 1; zero or less skips its
                // roll.
                if( be.fParam2 > 0 && (float)CaveInGame.GameData.Random.NextDouble() <= be.fParam2 )
                {
                    CreateBattleItem(be.Entity.Transform.Position);
                }
                else if (be.fParam1 > 0 && (float)CaveInGame.GameData.Random.NextDouble() <= be.fParam1)
                {
                    CaveTile tile = CaveInGame.GameData.CaveData.GetFreeTile(
                        Entity.Desc.x,
                        Entity.Desc.z, Entity.Desc.iParam1, Entity.Desc.iParam2);

                    // If the trigger's area has no free tile, this branch does nothing and no rock
                    // is dropped instead.
                    if (tile != null)
                    {
                        CreateCollapse(tile.tileX, tile.tileZ, true);
                    }
                }
                else
                {
                    DropRandomRock();
                }
            }
        }

    }
}
