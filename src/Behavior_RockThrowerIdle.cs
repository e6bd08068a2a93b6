/*
 * Snaps a rock thrower's entity onto the center of its cave tile when the behavior is built, and
 * does nothing per frame or on collision. The tile found from the current position is written into
 * the entity's descriptor, then converted back to a world position.
 */
using System;
using Microsoft.Xna.Framework;

namespace CaveIn
{
	public class Behavior_RockThrowerIdle : Behavior
	{
		public Behavior_RockThrowerIdle( Entity e ) : base( e )
		{
            Vector3 pos = Entity.Transform.Position;
            // Writes the tile coordinates into the descriptor by ref, so the entity's tile is
            // updated as a side effect.
            CaveInGame.GameData.CaveData.GetTilePosition( ref e.Desc.x, ref e.Desc.z, pos );
            CaveInGame.GameData.CaveData.GetWorldPosition(e.Desc.x, e.Desc.z, ref pos);
            // The default constructor puts the entity on the floor at height 0.
            pos.Y = 0.0f;
            e.Transform.Position = pos;
		}
		
		/// <summary>
		/// Same snapping, but the entity is placed at height 36 instead of 0.
		/// </summary>
		public Behavior_RockThrowerIdle( Entity e, float fPush ) : base( e )
		{
            Vector3 pos = Entity.Transform.Position;
            CaveInGame.GameData.CaveData.GetTilePosition(ref Entity.Desc.x, ref Entity.Desc.z, pos);
            CaveInGame.GameData.CaveData.GetWorldPosition(e.Desc.x, e.Desc.z, ref pos);
            pos.Y = 36f;
            Entity.Transform.Position = pos;
        }

		~Behavior_RockThrowerIdle()
		{
		}

		public override void Start( Behavior lastBehavior )
		{
		}

		public override void End( Behavior nextBehavior )
		{
		}

		public override void Update( TimeSpan time, TimeSpan elapsedTime )
		{
		}

		public override void HandleCollision( Collider collider, Vector3 pt1, Vector3 pt2 )
		{
		}
	}
}
