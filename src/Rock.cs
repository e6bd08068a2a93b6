/*
 * A rock entity whose colour comes from its descriptor's iParam4. It has a 32-unit collider, and
 * iParam3 picks its starting behaviour. Rendering queues a rock render task at its transform, then
 * defers to the base entity.
 */
using System;
using Microsoft.Xna.Framework;

namespace CaveIn
{
	public class Rock : Entity
	{
	
		/// <summary>
		/// The same iParam4 that pushers and the mini-map read as the rock's colour.
		/// </summary>
		public int Color
		{
			get
			{
				return desc.iParam4;
			}
		}
		
		#region Initialization
		
		
		
		public Rock( EntityDesc entityDesc ) : base( entityDesc )
		{
			desc = entityDesc;
            collider = new Collider( this, new Vector3( 32, 32, 32 ) );
					
			// Starting state from iParam3: 1 falling, 2 kicked, 3 shot, any other value idle.
			switch( entityDesc.iParam3 )
			{
				case 1:
				
					SetBehavior( new Behavior_RockFalling(this) );
					break;
					
				case 2:
				
					SetBehavior( new Behavior_RockKicked(this) );
					break;
					
				case 3:
				
					SetBehavior( new Behavior_RockShot(this) );
					break;
					
					
				default:
				
					SetBehavior( new Behavior_RockIdle(this) );
					break;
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

		#endregion
		
		#region Update & Render

		
		public override void Update(TimeSpan time, TimeSpan elapsedTime)
		{
			


			base.Update(time,elapsedTime);
		}
		
		public override void Render(EntityRenderer renderer)
		{
			// The task is queued before the base entity renders.
			renderer.AddRenderTask( RenderTypes.Rock, Desc, transform .Matrix );
			base.Render (renderer);
		}
		
		#endregion
		
		#region Setters/Getters
		#endregion
		
		
		
	}
}
