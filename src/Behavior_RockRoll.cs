/*
 * Moves a rock one tile at a time in a fixed direction, interpolating its position and rolling
 * rotation between tiles and emitting roll effect events. Each time a whole tile is crossed, the
 * rock is re-snapped to that tile and the next tile is checked. If that tile is out of bounds or
 * occupied, or the push timer is not full, the rock switches to the idle behavior and match
 * checking runs. A miner collision sets a push flag that keeps the timer full; any frame without
 * it drains the timer. Reaching a pit hands the rock to the falling behavior.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;


namespace CaveIn
{
    public class Behavior_RockRoll : Behavior
    {
        /// <summary>
        /// Elapsed seconds into the current tile; the rock crosses one tile per second, so this is
        /// also the fraction travelled.
        /// </summary>
        float fTileProgress;
        /// <summary>
        /// Seconds banked toward the next roll effect event.
        /// </summary>
        float fEmit;
        /// <summary>
        /// Push timer clamped to [0,1]; the rock continues past a tile boundary only while it is
        /// exactly 1.
        /// </summary>
        float fPushTime;
        /// <summary>
        /// Set by a miner collision and cleared at the end of each Update.
        /// </summary>
        bool bPush;

        public Vector3 RollDir
        {
            get { return vDir; }
        }

        /// <summary>
        /// Position where the current tile step began; interpolation runs from here along MoveDir.
        /// </summary>
        Vector3 vStart = new Vector3(0, 0, 0);
        Vector3 vDir = new Vector3(1, 0, 0);

        public Behavior_RockRoll(Entity e, Vector3 _vDir) : base(e) 
        {
            vDir = _vDir;
            // MoveDir is one tile long, so progress 1.0 covers exactly one tile.
            e.MoveDir = vDir * CaveData.sizeTile;

            vStart = Entity.Transform.Position;
            fTileProgress = 0.0f;
            // Starts full; the first frame without a push drops it below 1.
            fPushTime = 1.0f;
        }
        ~Behavior_RockRoll()
        {
        }

        public override void Start(Behavior lastBehavior)
        {
            base.Start(lastBehavior);
        }
        public override void End(Behavior nextBehavior)
        {
            base.End(nextBehavior);
        }

        // math stuff, not rock roller
        internal float ClampAngle( float rad )
        {
            // Wraps by whole turns into [0, 2π]; for example, 7 becomes about 0.717.
            for(; rad > Math.PI*2.0f;) rad -= (float)(Math.PI * 2.0);
            for(; rad < 0.0f;) rad += (float)(Math.PI * 2.0);

            return rad;
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            if (Entity.CheckPitFall())
            {
                // The rock is snapped to its tile before the falling behavior takes over from its
                // current height.
                Entity.SnapToGridPosition(Entity.Transform.Position.Y);
                Entity.SetBehavior(new Behavior_RockFalling(Entity, Entity.Transform.Position.Y));
                return;
            }


            fEmit += (float)elapsedTime.TotalSeconds;
            // Events start once more than 2.5 periods are banked, but only one period is
            // subtracted per event. After that first delay, one event goes out per period, with up
            // to 2.5 periods held in reserve.
            while (fEmit > (GameDefs.DefaultEffectEmissionRate * 2.5f))
            {
                // The effect is placed on the floor plane, ignoring the rock's height.
                Vector3 pos = new Vector3(Entity.Transform.Position.X, 0, Entity.Transform.Position.Z);
                BasicEvent evt = new BasicEvent("RockRoll", pos, "");
                CaveInGame.GameData.Event(evt);

                fEmit -= GameDefs.DefaultEffectEmissionRate;
            }

            
            fTileProgress += (float)elapsedTime.TotalSeconds;
            if (fTileProgress > 1.0f)
            {
                vStart += Entity.MoveDir;
                
                // The overshoot is carried over, so a progress of 1.05 leaves 0.05 into the next
                // tile.
                fTileProgress -= 1.0f;

                Entity.Transform.Position = vStart;
                
                // snap tiles
                CaveInGame.GameData.CaveData.GetTilePosition(ref Entity.Desc.x,
                                                             ref Entity.Desc.z,
                                                             Entity.Transform.Position);

                // Tile one step ahead in the roll direction.
                int iTileX = Utils.RoundFloat(Entity.Desc.x + vDir.X);
                int iTileZ = Utils.RoundFloat(Entity.Desc.z + vDir.Z);

                // update real position, stop rolling if hit something
                if (((iTileX < 0) || (iTileX >= CaveInGame.GameData.CaveData.CaveSizeX)) ||
                    ((iTileZ < 0) || (iTileZ >= CaveInGame.GameData.CaveData.CaveSizeZ)) ||
                    CaveInGame.GameData.CaveData.IsOccupied(iTileX, iTileZ) ||
                    (fPushTime < 1.0f))
                {
                    Entity.SetBehavior(new Behavior_RockIdle(Entity, fPushTime));
                    CaveInGame.GameData.CheckMatches((Rock)Entity);
                    return;
                }
                else
                {
                    // Match checking runs with the rock's tile marked occupied; the mark is
                    // removed afterwards because the rock keeps rolling.
                    CaveInGame.GameData.CaveData.SetOccupied(Entity, true);
                    
                    // check for gems !
                    CaveInGame.GameData.CheckMatches((Rock)Entity);

                    CaveInGame.GameData.CaveData.SetOccupied(Entity, false);
                }
            }

            Vector3 vNewPos = vStart + Entity.MoveDir * fTileProgress;
            Vector3 vDelta = vNewPos - Entity.Transform.Position;
            // The distance moved this frame, divided by 32, gives the rotation angle. The
            // direction components split it between two axes, so X motion turns about Z and Z
            // motion about X.
            float fDist = vDelta.Length() / 32.0f;
            Entity.Transform.PreRotate(fDist * vDir.Z, 0, -fDist * vDir.X);
            Entity.Transform.Position = vNewPos;


            if (bPush)
                fPushTime += (float)elapsedTime.TotalSeconds;
            else
                fPushTime -= (float)elapsedTime.TotalSeconds;

            // Keeps the timer in [0,1] so a long push cannot bank extra time.
            fPushTime = Math.Max(0.0f, Math.Min(1.0f, fPushTime));
            bPush = false;
        }

        /// <summary>
        /// Cave walls, idle rocks and any unlisted entity stop the roll and run match checking. A
        /// moving rock, pit, steam, diamond, item or trigger lets the rock continue, and a miner
        /// sets the push flag.
        /// </summary>
        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
        {
            // cave wall
            if (collider.Entity == null)
            {
                Entity.SetBehavior(new Behavior_RockIdle(Entity));
                CaveInGame.GameData.CheckMatches((Rock)Entity);
            }
            else if (collider.Entity is Rock)
            {
                if (collider.Entity.Behavior is Behavior_RockIdle)
                {
                    Entity.SetBehavior(new Behavior_RockIdle(Entity));
                    CaveInGame.GameData.CheckMatches((Rock)Entity);
                }
            }
            else if (collider.Entity is Miner)
            {
                bPush = true;
            }
            else if (collider.Entity is PitTile)
            {
                // don't block rolling
            }
            else if (collider.Entity is Steam || collider.Entity is Diamond)
            {
                // don't block rolling
            }
            else if (collider.Entity is Item)
            {
                // don't block rolling
            }
            else if (collider.Entity is Trigger)
            {
                // do nothing if we rolled through a trigger
            }
            else
            {
                Entity.SetBehavior(new Behavior_RockIdle(Entity));
                CaveInGame.GameData.CheckMatches((Rock)Entity);
            }  
        }
    }
}
