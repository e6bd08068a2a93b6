using System;
using Microsoft.Xna.Framework;

namespace CaveIn
{
     /// <summary>
    /// Summary description for Behavior_MinerSpinOutOfWorld
    /// </summary>
    /// 
    /// 
    public class Behavior_MinerSpinOutOfWorld : Behavior
    {
        /// <summary>
        /// Counts down from TIMEOUT to 0 and drives both the spin and the shrink.
        /// </summary>
        private float fTimeLeft = TIMEOUT;
        private const float TIMEOUT = 0.5f;

		public Behavior_MinerSpinOutOfWorld( Entity e)
            : base(e)
		{

		}

        ~Behavior_MinerSpinOutOfWorld()
        {
    
        }
     
        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            

            bool bRemove = false;

            //one more step
            fTimeLeft -= (float)elapsedTime.TotalSeconds;

            if (fTimeLeft < 0.0f)
            {
                // Clamped so the last frame shows the final pose instead of a negative scale or
                // angle.
                fTimeLeft = 0.0f;
                bRemove = true;
            }

            //parameterize it
            float fParam = fTimeLeft / TIMEOUT;

            //create a rotation around the Y axis
            Quaternion q = Quaternion.CreateFromAxisAngle(Vector3.Up, (float)(Math.PI * 4.0 * fParam));

            //scale down
            //don't allow zero! Some rendering code will freak out!
            Vector3 scale = new Vector3(0.333f*fParam + 0.0001f, 0.333f, 0.333f * fParam + 0.0001f);
          
            Entity.Transform.Rotation = q;
            Entity.Transform.Scale = scale;

            if (bRemove)
            {
                //done with this jazz
                Entity.SetBehavior(null);
                CaveInGame.GameData.RemoveEntity(Entity);
            }
          
        }

        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
        {


        }


    }
}
