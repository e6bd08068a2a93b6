/*
 * Defines a cart entity that claims its cave tile when it is added to the world. On arrival it
 * makes a rock on that tile crumble or removes a collapse there. When it leaves, it frees the tile
 * and raises a white "RockCrumble" event at its position. It also queues itself for rendering each
 * frame under the Cart render type. On request, it can spawn a kill trigger on its current tile.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

namespace CaveIn
{
    public class Cart : Entity
    {
        public Cart(EntityDesc entityDesc)
            : base(entityDesc)
		{
			// cache desc
			this.desc = entityDesc;
            // create collider
            this.collider = Collider.CreateStandardCollider(this);
		}

		~Cart()
		{
		}

		public override void OnAddToWorld()
		{
			base.OnAddToWorld();
            CaveTile ct = CaveInGame.GameData.CaveData.GetTile(Desc.x, Desc.z);
            // A rock already on the tile is not removed outright; it gets a crumble behavior.
            if (ct.entity is Rock)
            {
                ct.entity.SetBehavior(new Behavior_RockCrumble(ct.entity));
            }
            else if (ct.entity is Collapse)
                CaveInGame.GameData.RemoveEntity(ct.entity);
            // The check stops the cart from marking a tile it already occupies a second time.
            if (!CaveInGame.GameData.CaveData.AmIOccupying(Desc.x, Desc.z, this))
                CaveInGame.GameData.CaveData.SetOccupied(this, true);
		}
        public override void OnRemoveFromWorld()
        {
            base.OnRemoveFromWorld();

            // Releases the tile only if this cart still holds it, so a tile another entity has
            // taken over stays occupied.
            if (CaveInGame.GameData.CaveData.AmIOccupying(Desc.x, Desc.z, this))
                CaveInGame.GameData.CaveData.SetOccupied(this, false);
            Event e = new BasicEventColor("RockCrumble", Transform.Position, Color.White);
            CaveInGame.GameData.Event(e);
        }
        public override void Update(TimeSpan time, TimeSpan elapsedTime)
		{
			base.Update(time, elapsedTime);
		}

		public override void Render(EntityRenderer renderer)
		{
            renderer.AddRenderTask(RenderTypes.Cart, Desc, Transform.Matrix);

            base.Render(renderer);
		}
        internal void CreateKillTrigger()
        {
            EntityDesc trigger = new EntityDesc();
            trigger.type = EntityType.Trigger_Kill;
            // The trigger is snapped to the tile under the cart's current transform position, not
            // to the position in the description, so it follows where the cart has moved.
            CaveInGame.GameData.CaveData.GetTilePosition(ref trigger.x, ref trigger.z,Transform.Position);
            trigger.y = 0;
            trigger.fParam1 = 36.0f; //radius
            trigger.fParam2 = 1.0f;  // damage
            trigger.fParam3 = 0.0f;  //initial timer
            trigger.fParam4 = 0.0f;

            CaveInGame.GameData.CreateEntity(trigger);
        }

    }
}
