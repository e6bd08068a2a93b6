/*
 * Turns a rock into rubble. Both constructors move the entity to the world centre of its tile,
 * raised to FullSize height. The constructor that takes chances may also spawn an item or a
 * diamond there. On the first Update the rock is removed, its behavior is cleared and a
 * RockCrumble event is broadcast in the rock's colour, looked up by iParam4. Pickups are created
 * from fresh EntityDesc records placed on the same tile.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CaveIn
{
    public class Behavior_RockCrumble : Behavior
    {
        public Behavior_RockCrumble(Entity e)
            : base(e)
		{
		    Vector3 position = Entity.Transform.Position;
		    // The tile-then-world round trip snaps the position to the tile centre and also stores
		    // the tile indices in the entity's descriptor.
		    CaveInGame.GameData.CaveData.GetTilePosition(ref e.Desc.x, ref e.Desc.z, position);
		    CaveInGame.GameData.CaveData.GetWorldPosition(e.Desc.x, e.Desc.z, ref position);
		    position.Y = FullSize;
		    e.Transform.Position = position;
		}
        public Behavior_RockCrumble(Entity e, float fDiamondChance, float fItemChance)
			: base(e)
		{
		    Vector3 position = Entity.Transform.Position;
		    CaveInGame.GameData.CaveData.GetTilePosition(ref e.Desc.x, ref e.Desc.z, position);
		    CaveInGame.GameData.CaveData.GetWorldPosition(e.Desc.x, e.Desc.z, ref position);
		    position.Y = FullSize;
		    e.Transform.Position = position;

		    // In battle mode crumbling rocks never drop anything.
		    if (!CaveInGame.GameData.IsBattleMode())
            {
                // The item roll comes first and returns on success, so one rock drops at most one
                // pickup. For example, with item chance 0.1 and diamond chance 0.5, a roll of 0.05
                // gives an item. A roll of 0.3 followed by a second roll of 0.4 gives a diamond.
                // The > 0 test stops a zero item chance from winning on a roll of exactly 0.
                if (fItemChance > 0 && (float)CaveInGame.GameData.Random.NextDouble() <= fItemChance)
			    {
				    CreateItem();
				    return;
			    }

                // The diamond uses its own fresh roll, independent of the item roll above.
                if ((float)CaveInGame.GameData.Random.NextDouble() <= fDiamondChance)
				{
					CreateDiamond();
				}
            }
		}

		~Behavior_RockCrumble() { }

		public override void Start(Behavior lastBehavior)
		{
			base.Start(lastBehavior);
		}

		public override void Update(TimeSpan time, TimeSpan elapsedTime)
		{
			// Set entity to be removed
            CaveInGame.GameData.RemoveEntity(Entity);
            // Crumbling finishes within a single Update.
            Entity.SetBehavior(null);

			// Event "RockCrumble"
			BasicEventColor crumbleEvent = new BasicEventColor("RockCrumble", Entity.Transform.Position, EntityRenderer.ColorById[Entity.Desc.iParam4]);
		    CaveInGame.GameData.Event(crumbleEvent);
		}

        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2) { }

        internal void CreateDiamond()
		{
			EntityDesc diamond = new EntityDesc();
			diamond.type = EntityType.Diamond;
			CaveInGame.GameData.CaveData.GetTilePosition(ref diamond.x, ref diamond.z, Entity.Transform.Position);
			diamond.y = 0;
            diamond.fParam1 = 0;
            diamond.fParam2 = 0;
            diamond.fParam3 = 0;
            diamond.fParam4 = 0;

			CaveInGame.GameData.CreateEntity(diamond);
		}

        internal void CreateItem()
        {
            EntityDesc item = new EntityDesc();
            // Random.Next has an exclusive upper bound, so item types run from Beaker to RockBlast.
            item.type = (EntityType)CaveInGame.GameData.Random.Next((int)EntityType.Beaker, (int)EntityType.RockBlast + 1);
            CaveInGame.GameData.CaveData.GetTilePosition(ref item.x, ref item.z, Entity.Transform.Position);
            item.y = 0;
            item.fParam1 = 0;
            item.fParam2 = 0;
            item.fParam3 = 0;
            // Items get fParam4 -1, while diamonds get 0.
            item.fParam4 = -1;

            CaveInGame.GameData.CreateEntity(item);
        }
    }
}
