/*
 * Stands in the cave as a trigger that, when fired, replaces its own entity with a Collapse entity
 * on the same tile. It raises a "CaveCollapse" event, removes itself, and sends a "CameraShake"
 * event when its iParam4 is 1. While the behavior is active it holds its tile's occupancy. It is
 * drawn as a flat marker on the floor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CaveIn
{
    public class Behavior_TriggerCollapse : Behavior_TriggerBased
    {
        public Behavior_TriggerCollapse(Entity e) : base(e)
        {
        }

        ~Behavior_TriggerCollapse()
        {
        }
        
        /// <summary>
        /// Claims the tile only when it is free, so an entity already standing there keeps the
        /// tile.
        /// </summary>
        public override void Start(Behavior lastBehavior)
        {
            if (!CaveInGame.GameData.CaveData.IsOccupied(Entity.Desc.x, Entity.Desc.z))
            {
                CaveInGame.GameData.CaveData.SetOccupied(Entity, true);
            }
            base.Start(lastBehavior);
        }

        public override void End(Behavior nextBehavior)
        {
            // Releases the tile only if this entity still holds it, so an entity that took the
            // tile since then is not cleared.
            if (CaveInGame.GameData.CaveData.AmIOccupying(Entity.Desc.x, Entity.Desc.z, Entity))
            {
                CaveInGame.GameData.CaveData.SetOccupied(Entity, false);
            }
            base.End(nextBehavior);
        }

        public override void OnTrigger()
        {
            EntityDesc collapse = new EntityDesc();
            collapse.type = EntityType.Collapse;
            collapse.x = Entity.Desc.x;
            collapse.y = Entity.Desc.y;
            collapse.z = Entity.Desc.z;
            collapse.iParam1 = 0;
            collapse.iParam2 = 0;
            // iParam3 is copied through because Collapse.OnAddToWorld reads it: nonzero adds a
            // kill trigger, and 2 also adds a temporary-collapse behavior.
            collapse.iParam3 = Entity.Desc.iParam3;
            collapse.iParam4 = 0;
            CaveInGame.GameData.CreateEntity(collapse);

            BasicEvent collapseEvent = new BasicEvent("CaveCollapse", Entity.Transform.Position, "");
            CaveInGame.GameData.Event(collapseEvent);

            // Remove me
            CaveInGame.GameData.RemoveEntity(Entity);
            // The shake check still reads this entity's Desc after RemoveEntity has been called on
            // it.
            if (Entity.Desc.iParam4 == 1)
            {
                Event shakeEvent = new Event("CameraShake");
                CaveInGame.GameData.Event(shakeEvent);
            }
        }

        public override bool IsRendered()
        {
            return true;
        }

        public override void Render(EntityRenderer renderer)
        {
            // This is a mini-rock adjusted to be flat.
            Matrix mat = Matrix.CreateTranslation(Entity.Transform.Position.X, 0, Entity.Transform.Position.Z);
            // The height is set to zero, so the marker sits on the floor whatever the entity's own
            // Y is.
            renderer.AddRenderTask(RenderTypes.LocationDrop, Entity.Desc, mat);
        }
    }
}
