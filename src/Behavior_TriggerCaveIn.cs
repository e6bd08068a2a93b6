/*
 * Drives a cave-in trigger. Each timer trigger re-arms itself from the descriptor's fParam3 and
 * either drops one rock or, in mode 3, queues every free tile. Queued tiles are filled one per
 * frame with mineral rocks that start high above the floor. The descriptor's iParam4 picks the
 * mode. In mode 1 the first trigger also shortens the interval to 0.01 s, zeroes the game timer
 * and clears the no-drop mark on every tile. Before the first trigger, Update keeps the game timer
 * no higher than the time left.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CaveIn
{
    public class Behavior_TriggerCaveIn : Behavior_TriggerBased
    {
        private Random rand = new Random();

        public Behavior_TriggerCaveIn(Entity e)
            : base(e)
        {
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            base.Update(time, elapsedTime);

            // Until the first trigger, the game timer is pulled down to TimeLeft, or set to it
            // while still zero: a timer of 30 with 12 left becomes 12.
            if (TriggerCount == 0)
            {
                if (CaveInGame.GameData.Timer > TimeLeft ||
                    CaveInGame.GameData.Timer == 0.0f)
                {
                    CaveInGame.GameData.Timer = TimeLeft;
                }
            }

            if (m_droptiles != null)
            {
                // Handles one queued tile per Update. A mineral rock is created only when the
                // tile's CanDrop flag bit is clear, then raised to a height between 200 and 300 so
                // it falls in. The tile leaves the queue either way.
                CaveTile tile = m_droptiles[0];

                if ((tile.flags & CaveTiles.FlagMask_CanDrop) == 0)
                {
                    Entity entity = CaveInGame.GameData.CreateRock(
                        tile.tileX, tile.tileZ, (int)RockType.Mineral, 1);
                
                    Vector3 pos = entity.Transform.Position;

                    pos.Y = 200.0f + 100.0f * (float)CaveInGame.GameData.Random.NextDouble();

                    entity.Transform.Position = pos;
                }
                m_droptiles.RemoveAt(0);

                // The queue becomes null once drained, so the check above skips it until
                // DropRocksLikeCrazy fills it again.
                if(m_droptiles.Count == 0)
                {
                    m_droptiles = null;
                }
            }
        }

        ~Behavior_TriggerCaveIn()
        {
        }
       public override void OnTrigger()
       {
            if (TriggerCount == 1)
            {
                if (Entity.Desc.iParam4 == 1)
                {
                    // Writing fParam3 before the SetTimer call below makes every later trigger
                    // come 0.01 s apart.
                    Entity.Desc.fParam3 = 0.01f;
                    CaveInGame.GameData.Timer = 0.0f;

                    Event ev = new Event("CameraShake");

                    CaveInGame.GameData.Event(ev);


                    for (int x = 0;
                        x < CaveInGame.GameData.CaveData.CaveSizeX;
                        x++)
                    {
                        for (int z = 0;
                            z < CaveInGame.GameData.CaveData.CaveSizeZ;
                            z++)
                        {
                            CaveInGame.GameData.CaveData.SetNoDrop(x, z, false);
                        }
                    }
                }
            }

            SetTimer(Entity.Desc.fParam3);

            // Mode 3 resets the trigger count and queues every free tile instead of dropping a
            // single rock.
            if (Entity.Desc.iParam4 == 3)
            {
                ResetTriggerCount();
                DropRocksLikeCrazy();

                Event ev = new Event("CameraShake");

                CaveInGame.GameData.Event(ev);

            }
            else
            {

                DropRock();
            }
       }
        /// <summary>
        /// Picks a tile through GetFreeTile, passing whether iParam4 is non-zero. The rock takes
        /// NextRockColor, which is rerolled (0 to 7) only after a rock was created. Returns null
        /// when no tile is free.
        /// </summary>
        protected Entity DropRandomRock()
        {
            Entity entity = null;

            CaveTile tile = CaveInGame.GameData.CaveData.GetFreeTile(Entity.Desc.iParam4 != 0);

            if (tile != null)
            {
                entity = CaveInGame.GameData.CreateRock(tile.tileX, tile.tileZ,
                    CaveInGame.GameData.NextRockColor, 1);

                CaveInGame.GameData.CaveData.ValidateCaveData();

                CaveInGame.GameData.NextRockColor =
                    CaveInGame.GameData.Random.Next(8);

            }
            return entity;
        }
        protected Entity DropRock()
        {
            Entity entity = null;

            CaveTile tile = CaveInGame.GameData.CaveData.GetFreeTile(Entity.Desc.iParam4 != 0);

            if (tile != null)
            {
                // Any non-zero mode drops a mineral rock; mode 0 passes -1 as the color.
                if (Entity.Desc.iParam4 != 0)
                {
                    entity = CaveInGame.GameData.CreateRock(
                        tile.tileX, tile.tileZ, (int)RockType.Mineral, 1);
                }
                else
                {
                    entity = CaveInGame.GameData.CreateRock(
                        tile.tileX, tile.tileZ, -1, 1);

                }
                
                CaveInGame.GameData.CaveData.ValidateCaveData();
            }
            return entity;
        }
        
        /// <summary>
        /// Pending tiles for the one-per-frame fill; null when nothing is queued.
        /// </summary>
        List<CaveTile> m_droptiles = null;
        protected void DropRocksLikeCrazy()
        {
            // Copies the free-tile list so Update consumes a queue of its own.
            m_droptiles = new List<CaveTile>(CaveInGame.GameData.CaveData.FreeTileList.Count);
            
            foreach (CaveTile tile in CaveInGame.GameData.CaveData.FreeTileList)
            {
                m_droptiles.Add(tile);
            }
            // With no free tile there is nothing to queue; Update reads a queue only when it is not null.
            if (m_droptiles.Count == 0)
            {
                m_droptiles = null;
            }
        }
    }
}
