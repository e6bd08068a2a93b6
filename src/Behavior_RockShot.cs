/*
 * Makes a shot rock that behaves like a kicked rock, except that collisions with RockThrower
 * entities are ignored completely.
 */
using Microsoft.Xna.Framework;

namespace CaveIn
{
    public class Behavior_RockShot : Behavior_RockKicked
    {
        public Behavior_RockShot(Entity e)
            : base(e)
        {
        }

        public Behavior_RockShot(Entity e, Vector3 _vDir) 
            : base(e, _vDir)
        {
        }

        ~Behavior_RockShot()
        {
        }

        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
        {
            // Returning early also skips the base collision handling, so the rock keeps moving
            // through any thrower.
            if (collider.Entity is RockThrower)
                return;

            base.HandleCollision(collider, pt1, pt2);
        }
    };
}
