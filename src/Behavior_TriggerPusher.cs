/*
 * Pushes rocks away when they touch this trigger: a rock that qualifies is switched to fast
 * rolling in a direction set by the trigger's own angle. Qualifying means the trigger is not
 * paused, the rock's colour is 7 or above (or the trigger pushes all colours), and the rock is
 * idle or bouncing.
 */
using System;

namespace CaveIn
{
	public class Behavior_TriggerPusher : Behavior_TriggerBased
	{

		bool		bAll = false;
		
		public Behavior_TriggerPusher( Entity e ) : base( e )
		{	
			// iParam3 of 1 makes the trigger push rocks of every colour, not just those with
			// colour 7 and above.
			bAll = e.Desc.iParam3 == 1 ? true : false;		
		}
		
		~Behavior_TriggerPusher()
		{
		}
		
		
		
		public override void OnTrigger()
		{
		}
		
		
		public override void HandleCollision( Collider collider, Microsoft.Xna.Framework.Vector3 pt1, Microsoft.Xna.Framework.Vector3 pt2 )
		{
		
			if( Pause == false )
			{
				if( collider.Entity is Rock )
				{					
					if( collider.Entity.Desc.iParam4 >= 7 || bAll == true )
					{
				
						if((collider.Entity.Behavior is Behavior_RockIdle)
						   || (collider.Entity.Behavior is Behavior_RockBounce)
						   )
						{

							Microsoft.Xna.Framework.Vector3 dir = new Microsoft.Xna.Framework.Vector3();
							Microsoft.Xna.Framework.Matrix m = new Microsoft.Xna.Framework.Matrix();
							
							// fParam4 is a yaw angle in degrees; for 90 the +Z unit vector becomes
							// +X, so the rock rolls along +X.
							Microsoft.Xna.Framework.Matrix.CreateRotationY(Entity.Desc.fParam4 * (float)Math.PI/180.0f, out m);							
							dir = Microsoft.Xna.Framework.Vector3.Transform(Microsoft.Xna.Framework.Vector3.UnitZ, m);
						
							collider.Entity.SetBehavior( new Behavior_RockRollFast( collider.Entity, dir ) );
						}
					}
			
				}
			}
			
		
			// Reached on every collision, pushed or not, so the base trigger handling still runs.
			base.HandleCollision (collider, pt1, pt2);
		}
		
		
		
	}
}
