/*
 * An entity for a collapsed cave tile, with a static collider. When it enters the world it settles
 * whatever already holds its tile: a Rock starts crumbling, an older Collapse is unregistered and
 * removed, and an Item loses its claim on the tile. It then takes the tile, turns to a random
 * quarter rotation, and, depending on iParam3, spawns a kill trigger and a temporary-collapse
 * behavior. When it leaves the world it frees the tile if it still holds it and raises a
 * "RockCrumble" event at its position.
 */
using System;
using Microsoft.Xna.Framework;

namespace CaveIn
{
    public class Collapse : Entity
    {
        public Collapse(EntityDesc entityDesc)
            : base(entityDesc)
        {
            desc = entityDesc;
            collider = Collider.CreateStandardCollider(this);
            // Static, so the collider blocks other entities without being moved by them.
            collider.Static = true;
        }

        ~Collapse()
        {
        }

        public override void OnAddToWorld()
        {
            base.OnAddToWorld();

            // Grab collisions that I should not be here...
            CaveTile tile = CaveInGame.GameData.CaveData.GetTile(Desc.x, Desc.z);
            if (tile.entity as Rock != null)
            {
                // A rock is not removed here; its crumble behavior handles its exit.
                tile.entity.SetBehavior(new Behavior_RockCrumble(tile.entity));
            }
            else if (tile.entity as Collapse != null)
            {
                // The older collapse is kept in a local so that the same entity is unregistered
                // and then removed.
                Entity e = tile.entity;
                CaveInGame.GameData.CaveData.SetOccupied(e, false);
                CaveInGame.GameData.RemoveEntity(e);
            }
            else if (tile.entity as Item != null)
            {
                // The item stays in the world but no longer counts as occupying the tile.
                CaveInGame.GameData.CaveData.SetOccupied(tile.entity, false);
            }

            // The claim is skipped if this collapse already holds the tile.
            if (!CaveInGame.GameData.CaveData.AmIOccupying(Desc.x, Desc.z, this))
            {
                CaveInGame.GameData.CaveData.SetOccupied(this, true);
            }


            // Next(0, 4) yields 0 to 3, so rotations are 0, 90, 180 or 270 degrees.
            switch (CaveInGame.GameData.Random.Next(0, 4))
            {
            case 1: this.Transform.PreRotate(0, MathHelper.Pi * 0.5f, 0); break;
            case 2: this.Transform.PreRotate(0, MathHelper.Pi * 1.0f, 0); break;
            case 3: this.Transform.PreRotate(0, MathHelper.Pi * 1.5f, 0); break;
            case 0: break;
            }

            // iParam3 of 0 means a plain collapse. Any nonzero value adds a kill trigger, and 2
            // also makes the collapse temporary through Behavior_CollapseTemp.
            if (Desc.iParam3 != 0)
            {
                CreateKillTrigger();
            }
            if (Desc.iParam3 == 2)
            {
                SetBehavior(new Behavior_CollapseTemp(this));
            }
        }

        public override void OnRemoveFromWorld()
        {
            base.OnRemoveFromWorld();

            // Frees the tile only if no other entity has taken it since.
            if (CaveInGame.GameData.CaveData.AmIOccupying(Desc.x, Desc.z, this))
            {
                CaveInGame.GameData.CaveData.SetOccupied(this, false);
            }

            BasicEventColor eventColor = new BasicEventColor("RockCrumble", this.Transform.Position, Color.White);
            CaveInGame.GameData.Event(eventColor);
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            base.Update(time, elapsedTime);
        }
        
        public override void Render(EntityRenderer renderer)
        {
            renderer.AddRenderTask(RenderTypes.Collapse, Desc, transform.Matrix);
            base.Render(renderer);
        }

        /// <summary>
        /// Spawns a Trigger_Kill entity on this collapse's tile at floor height, with fParam1 set
        /// to 36 and fParam2 set to 1. GetTilePosition writes the tile coordinates through the ref
        /// fields.
        /// </summary>
        internal void CreateKillTrigger()
        {
            EntityDesc d = new EntityDesc();
            d.type = EntityType.Trigger_Kill;
            CaveInGame.GameData.CaveData.GetTilePosition(ref d.x, ref d.z, Transform.Position);
            d.y = 0;
            d.fParam1 = 12 * 3;
            d.fParam2 = 1;
            d.fParam3 = 0;
            d.fParam4 = 0;
            CaveInGame.GameData.CreateEntity(d);
        }
    }
}
