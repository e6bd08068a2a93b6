using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CaveIn
{
    /// <summary>
    /// A rock dropping onto its tile: near the floor it bounces, or crumbles when the tile is taken;
    /// over a pit it sinks and shrinks until it is removed.
    /// </summary>
    public class Behavior_RockFalling : Behavior
    {
        /*-----------------------------------------------------------------------------
         * Constants.
         *---------------------------------------------------------------------------*/
        /*-----------------------------------------------------------------------------
         * Defines.
         *---------------------------------------------------------------------------*/
        /*-----------------------------------------------------------------------------
         * Enums.
         *---------------------------------------------------------------------------*/
        /*-----------------------------------------------------------------------------
         * Member Variables.
         *---------------------------------------------------------------------------*/
        bool m_bPitfall;
        /// <summary>
        /// Set only when Start turned no-drop on, so End clears only a flag this behavior set
        /// itself.
        /// </summary>
        bool m_bRevertNoDrop;

        /// <summary>
        /// Created in Start and removed in End; the kill trigger is not kept.
        /// </summary>
        Entity m_DangerEntity;
        CaveTile m_Tile;

        /*-----------------------------------------------------------------------------
         * Gets/Sets
         *---------------------------------------------------------------------------*/
        /*-----------------------------------------------------------------------------
         * Ctor/Dtor.
         *---------------------------------------------------------------------------*/
        public Behavior_RockFalling(Entity e)
			: base(e)
		{
            // make sure we're actually where it says we are
            e.SnapToGridPosition(FullSize);

            Vector3 vPos = Entity.Transform.Position;
            // Starts at 2000 and drops 1000 units per second in Update, so it reaches the floor in
            // about two seconds.
            vPos.Y = 2000.0f;

            e.Transform.Position = vPos;
		}

        public Behavior_RockFalling(Entity e, float y)
            : base(e)
        {
            // make sure we're actually where it says we are
            e.SnapToGridPosition(FullSize);

            Vector3 vPos = Entity.Transform.Position;
            vPos.Y = y;

            e.Transform.Position = vPos;
            e.MoveDir = new Vector3(0, -1, 0);
        }

        ~Behavior_RockFalling() 
        {
        }

        /*-----------------------------------------------------------------------------
         * Override Methods.
         *---------------------------------------------------------------------------*/
        public override void Start(Behavior lastBehavior)
        {
            m_Tile = CaveInGame.GameData.CaveData.GetTile(Entity.Desc.x, Entity.Desc.z);
            // A null tile counts as not a pit.
            if (m_Tile != null && (m_Tile.flags & CaveTiles.TypeMask) == CaveTiles.Pit)
            {
                m_bPitfall = true;
            }
            if (!CaveInGame.GameData.CaveData.IsNoDrop(Entity.Desc.x, Entity.Desc.z))
            {
                CaveInGame.GameData.CaveData.SetNoDrop(Entity.Desc.x, Entity.Desc.z, true);
                m_bRevertNoDrop = true;
            }
            CreateDangerTrigger();
		}

        public override void End(Behavior nextBehavior)
        {
            RemoveDangerTrigger();
            if (m_bRevertNoDrop)
            {
                CaveInGame.GameData.CaveData.SetNoDrop(Entity.Desc.x, Entity.Desc.z, false);
                m_bRevertNoDrop = false;
            }
            m_Tile = null;
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            if (Entity.Collider != null)
            {
                Vector3 vPos = Entity.Transform.Position;
                // Fall speed is 1000 units per second regardless of which constructor set the
                // height.
                vPos.Y -= (float)elapsedTime.TotalSeconds * 1000.0f;
                Entity.Transform.Position = vPos;

                // We want to trigger our little "oh crap was dropped" sound a little before the rock has landed, does that by comparing the transform with the collider size.
                // If this is a pitfall don't try to do any of this!
                if (m_bPitfall == false && Entity.Transform.Position.Y < Entity.Collider.Radius)
                {
                    // Mineral rocks, and rocks landing on an occupied tile, crumble instead of
                    // bouncing.
                    if (Entity.Desc.iParam4 == (int)RockType.Mineral || CaveInGame.GameData.CaveData.IsOccupied(Entity.Desc.x, Entity.Desc.z))
                    {
                        Entity.SetBehavior(new Behavior_RockCrumble(Entity));
                    }
                    else
                    {
                        BasicEventColor droppedEvent = new BasicEventColor("RockDropped", this.Entity.Transform.Position,
                            EntityRenderer.ColorById[Entity.Desc.iParam4]);

                        CaveInGame.GameData.Event(droppedEvent);

                        Entity.SetBehavior(new Behavior_RockBounce(Entity));
                    }
                    // Either way a kill trigger is left on the tile; the return skips the pit
                    // scaling below.
                    CreateKillTrigger();
                    return;
                }

                // For this range to exist maxTileDepth must be below zero. Example with a depth of
                // -100: Y = -50 gives 1 - 0.5 = 0.5, and Y = -100 gives 0.
                if (Entity.Transform.Position.Y < 0 && Entity.Transform.Position.Y >= CaveData.maxTileDepth)
                {
                    // Make the rock slowly disapear as it falls into the pit

                    float fMult = 1 - Entity.Transform.Position.Y / CaveData.maxTileDepth;
                    Vector3 scale = Entity.Transform.Scale;
                    scale.X = fMult;
                    scale.Y = fMult;
                    scale.Z = fMult;
                    Entity.Transform.Scale = scale;
                }
                else if (Entity.Transform.Position.Y < CaveData.maxTileDepth)
                {
                    // The behavior is cleared first, so its End removes the danger trigger and
                    // restores no-drop before the rock goes.
                    Entity.SetBehavior(null);
                    CaveInGame.GameData.RemoveEntity(Entity);
                }
            }
            else
            {
                // Without a collider the rock lands at once, skipping the fall.
                CreateKillTrigger();

                if (Entity.Desc.iParam4 == (int)RockType.Mineral)
                {
                    Entity.SetBehavior(new Behavior_RockCrumble(Entity));
                }
                else
                {
                    Entity.SetBehavior(new Behavior_RockIdle(Entity));
                }
            }

        }

        public override bool IsRendered()
        {
            if (m_bPitfall)
            {
                // Over a pit the rock is hidden unless the tile carries Flag_NoFall.
                if ((m_Tile.flags & CaveTiles.Flag_NoFall) == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Placed at the rock's tile at floor height, with the same parameters as the danger
        /// trigger; only the type differs.
        /// </summary>
        internal void CreateKillTrigger()
        {
            // Create the minor threat for the aprons falling off the edge. DIE MINERS DIE
            EntityDesc trigger = new EntityDesc();
            trigger.type = EntityType.Trigger_Kill;
            CaveInGame.GameData.CaveData.GetTilePosition(ref trigger.x, ref trigger.z, Entity.Transform.Position);
            trigger.y = 0;
            trigger.fParam1 = 36;
            trigger.fParam2 = 1;
            trigger.fParam3 = 0;
            trigger.fParam4 = 0;
            CaveInGame.GameData.CreateEntity(trigger);
        }

        internal void CreateDangerTrigger()
        {
            // Create a danger trigger on the tile the rock is falling onto.
            EntityDesc trigger = new EntityDesc();
            trigger.type = EntityType.Trigger_Danger;
            CaveInGame.GameData.CaveData.GetTilePosition(ref trigger.x, ref trigger.z, Entity.Transform.Position);
            trigger.y = 0;
            trigger.fParam1 = 36;
            trigger.fParam2 = 1;
            trigger.fParam3 = 0;
            trigger.fParam4 = 0;
            m_DangerEntity = CaveInGame.GameData.CreateEntity(trigger);
        }

        internal void RemoveDangerTrigger()
        {
            if (m_DangerEntity != null)
            {
                CaveInGame.GameData.RemoveEntity(m_DangerEntity);
                m_DangerEntity = null;
            }
        }

        public override void Render(EntityRenderer renderer)
        {
            // The drop marker sits 0.10 above the floor under the rock, whatever its height.
            Matrix _shadowMat = Matrix.CreateTranslation(Entity.Transform.Position.X, 0.10f, Entity.Transform.Position.Z);
            renderer.AddRenderTask(RenderTypes.LocationDrop, Entity.Desc, _shadowMat);
        }

        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
        {
            if (collider.Entity is Miner)
            {
                // Over a pit a miner is never killed by the rock.
                if (!m_bPitfall)
                {
                    collider.Entity.SetBehavior(new Behavior_MinerDeath(collider.Entity));
                    Entity.SetBehavior(new Behavior_RockCrumble(Entity));
                }
            }
            else if (collider.Entity is Steam)
            {
                // ignore
            }
            else if (collider.Entity is Diamond)
            {
                // Ignore collisions with Diamonds. This fixes the issues with rocks fell through diamonds that were place under
                // rocks and were allowing rocks to stack ontop of diamonds. Nice.
            }
			else if (collider.Entity is Item)
            {
                // Ignore Items - added after the Diamond Collision was added - potential for unexpected things this could 
                // protect us from
            }
            else if (collider.Entity is Trigger)
            {
                // Ignore Triggers
            }
            else
            {
                // Anything not listed above, such as another rock, makes this rock crumble.
                Entity.SetBehavior(new Behavior_RockCrumble(Entity));
            }
        }
    }
}
