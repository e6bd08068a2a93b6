using System;
using Microsoft.Xna.Framework;

namespace CaveIn
{
	public class PitTile : PassableEntity
	{
		/// <summary>
		/// Picks the pit's behavior from iParam3: 0 gives the safe behavior, and any other value
		/// gives the unsafe one.
		/// </summary>
		public PitTile( EntityDesc entityDesc ) : base( entityDesc )
		{
            int type = desc.iParam3;
            if (type == 0)
            {
                SetBehavior(new Behavior_PitTileSafe(this));
            }
            else
            {
                SetBehavior(new Behavior_PitTileUnSafe(this));
            }

            // A pit does not move, so its collider is marked static when the base entity created
            // one.
            if (collider != null)
            {
                collider.Static = true;
            }
        }
		
        public override void OnAddToWorld()
        {
            base.OnAddToWorld();
        }

        public override void OnRemoveFromWorld()
        {
            base.OnRemoveFromWorld();
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            base.Update(time, elapsedTime);
        }

        public override void Render(EntityRenderer renderer)
        {
            // Draws the pit through the renderer using its descriptor and current transform
            // matrix.
            renderer.AddRenderTask(RenderTypes.PitTile,
                Desc, transform.Matrix);
        }

        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
        {
            base.HandleCollision(collider, pt1, pt2);
        }
	}
}
