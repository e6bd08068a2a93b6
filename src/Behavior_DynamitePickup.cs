/*
 * Turns a dynamite entity into a collectible. On start it snaps to the grid and is made opaque,
 * and each frame it bobs up and down and spins. A miner touching it removes it from the world,
 * adds one to the dynamite count and raises a "Dynamite Pickup" event.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CaveIn
{
    public class Behavior_DynamitePickup : Behavior
    {
        float m_fBobPhase = 0;

        public Behavior_DynamitePickup(Entity e)
            : base(e) { }

        ~Behavior_DynamitePickup()
        { }

        public override void Start(Behavior lastBehavior)
        {
            Entity.SnapToGridPosition(18);

            Dynamite pDynamite = Entity as Dynamite;
            pDynamite.Transparent = false;
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            float fElapsedSec = (float)elapsedTime.TotalSeconds;

            // The phase advances 4 radians per second, so one bob takes about 1.57 seconds. The
            // loop pulls it back to at most 2π so the float never grows without bound.
            m_fBobPhase += fElapsedSec * 4;
            while (m_fBobPhase > MathHelper.TwoPi)
            {
                m_fBobPhase -= MathHelper.TwoPi;
            }

            // The height swings between 10 and 26 (18 ± 8). Only Y is replaced, so X and Z stay
            // where they are.
            float fOffset = (float)(Math.Cos(m_fBobPhase) * 8.0);
            Vector3 vPos = Entity.Transform.Position;
            vPos.Y = 18.0f + fOffset;

            // Spins half a turn per second about the Y axis.
            Entity.Transform.PreRotate(0, MathHelper.Pi * fElapsedSec, 0.0f);
            Entity.Transform.Position = vPos;

            base.Update(time, elapsedTime);
        }

        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
        {
            if (collider.Entity is Miner)
            {
                Entity.SetBehavior(null);
                CaveInGame.GameData.RemoveEntity(Entity);

                CaveInGame.GameData.NumDynamite++;
                BasicEvent evt = new BasicEvent("Dynamite Pickup", Entity.Transform.Position, "");
                CaveInGame.GameData.Event(evt);
            }
        }
    }
}
