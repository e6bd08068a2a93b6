/*
 * Spawns rocks on the tile recorded in the owning entity's description each time the trigger
 * fires, until a spawn count stored in that description runs out. The colour is read from iParam4
 * once, in the constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

namespace CaveIn
{
    public class Behavior_TriggerSpawnRock : Behavior_TriggerBased
    {
        int m_spawnColor = -1;

        public Behavior_TriggerSpawnRock(Entity e)
            : base(e)
        {
            if (Entity.Desc.iParam4 >= 1 && Entity.Desc.iParam4 <= 10)
            {
                // rock param is between 0-9, but we fill in this trigger type w/ 1-10.  Just subtract 1 to reconcile the difference.
                m_spawnColor = Entity.Desc.iParam4 - 1;
            }
            else
            {
                // Any value outside 1–10, including 0, leaves the colour at -1, and that value is
                // passed to CreateRock unchanged.
                m_spawnColor = -1;
            }
        }
        ~Behavior_TriggerSpawnRock()
        {
        }

        public override void OnTrigger()
        {
            if (Entity.Desc.iParam3 > 0)
            {
                // The count lives on the shared description, so it drops across firings: with
                // iParam3 = 3, three rocks spawn, and after that OnTrigger does nothing and the
                // timer is no longer reset.
                Entity.Desc.iParam3--; // decrement spawns...
                Entity rock = CaveInGame.GameData.CreateRock(Entity.Desc.x, Entity.Desc.z, m_spawnColor, 1);

                // Only a positive y overrides the height CreateRock chose; y = 0 keeps the rock at
                // its default height.
                if (Entity.Desc.y > 0)
                {
                    Vector3 pos = rock.Transform.Position;
                    pos.Y = (float)Entity.Desc.y;
                    rock.Transform.Position = pos;
                }
                ResetTimer();
            }
        }
    }

}
