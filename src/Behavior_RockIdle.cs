/*
 * Controls a rock resting on the grid. While idle, the rock holds its tile's occupancy and has a
 * static collider; Start claims both and End releases them. Miner collisions report a push
 * direction through HandleCollision. Update then counts how long the same direction has been
 * pushed without a break, and after k_fPushTime it hands the rock to a rolling behavior, provided
 * the target tile is on the map and free or holds a miner. Update checks for a pit first. Contact
 * with another idle rock on the same tile, a rock thrower or a collapse makes this rock crumble.
 */
using System;
using Microsoft.Xna.Framework;


namespace CaveIn
{
    public class Behavior_RockIdle : Behavior
    {

        /// <summary>
        /// Set by HandleCollision and reset to zero at the end of every Update, so after Update it
        /// reads zero until the next matching miner collision.
        /// </summary>
        public Vector3 PushDir
        {
            get
            {
                return vPushDir;
            }
        }
        /// <summary>
        /// vPushDir is this frame's push, and vDstPushDir is the direction fPushTime is counting
        /// toward.
        /// </summary>
        private Vector3 vPushDir = new Vector3(0, 0, 0);
        private Vector3 vDstPushDir = new Vector3(0, 0, 0);

        /// <summary>
        /// OwnerID of the last user-input miner that touched the rock. It becomes the rock's
        /// OwnerID when the rock rolls; -1 until a miner touches it.
        /// </summary>
        private int iPusher = -1;

        /// <summary>
        /// Seconds of unbroken push in vDstPushDir. The second constructor can seed this value, so
        /// a rock that has just rolled keeps its count.
        /// </summary>
        private float fPushTime;
        /// <summary>
        /// At 60 updates per second this threshold is about 15 frames of continuous push.
        /// </summary>
        public const float k_fPushTime = 0.25f;

        /// <summary>
        /// Can be null if the lookup failed; Update retries the lookup each frame until it finds a
        /// tile.
        /// </summary>
        private CaveTile tile;
        //----------------------------
        public Behavior_RockIdle(Entity e)
            : base(e)
        {
            Vector3 vPos = Entity.Transform.Position;
            // Snap the spawn position to its tile and back to that tile's world position, so the
            // rock sits on the grid at height FullSize.
            CaveInGame.GameData.CaveData.GetTilePosition(ref e.Desc.x, ref e.Desc.z, vPos);

            CaveInGame.GameData.CaveData.GetWorldPosition(e.Desc.x, e.Desc.z, ref vPos);
            vPos.Y = FullSize;

            e.Transform.Position = vPos;
            e.MoveDir = Vector3.Zero;

            tile = CaveInGame.GameData.CaveData.GetTile(e.Desc.x, e.Desc.z);

        }
        //=========================
        public Behavior_RockIdle(Entity e, float fPush)
            : base(e)
        {
            fPushTime = fPush;
            // The carried push counts for the direction the rock just rolled in (its MoveDir, one
            // 72-unit tile step), so the next push that way does not restart the timer.
            vDstPushDir = e.MoveDir / CaveData.sizeTile;
            e.SnapToGridPosition(FullSize);

            tile = CaveInGame.GameData.CaveData.GetTile(e.Desc.x, e.Desc.z);

        }
        //=========================
        ~Behavior_RockIdle()
        {

        }
        //-----------------------------
        public override void Start(Behavior lastBehavior)
        {
            // Takes the tile only if this rock does not already hold it. If any other entity holds
            // the tile, this rock switches to crumbling instead of sharing it.
            if (!CaveInGame.GameData.CaveData.AmIOccupying(Entity.Desc.x, Entity.Desc.z, Entity))
            {
                if (!CaveInGame.GameData.CaveData.IsOccupied(Entity.Desc.x, Entity.Desc.z))
                {
                    CaveInGame.GameData.CaveData.SetOccupied(Entity, true);
                }
                else  //uh-oh... 2 rocks in the same spot
                {
                    Entity.SetBehavior(new Behavior_RockCrumble(Entity));
                }
            }
            // End sets the collider back to non-static, so whatever behavior comes next starts
            // with a movable collider.
            Entity.Collider.Static = true;

        }
        //-----------------------------
        public override void End(Behavior nextBehavior)
        {
            // Frees the tile only if this rock is its recorded occupant, so a rock that crumbled
            // on arrival does not clear the occupancy of the entity that really holds the tile.
            if (CaveInGame.GameData.CaveData.AmIOccupying(Entity.Desc.x, Entity.Desc.z, Entity))
            {
                CaveInGame.GameData.CaveData.SetOccupied(Entity, false);
            }
            Entity.Collider.Static = false;
        }
        //------------------------------
        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            //check pit falling: do first because we might change behaviors
            if (tile == null)
            {
                tile = CaveInGame.GameData.CaveData.GetTile(Entity.Desc.x, Entity.Desc.z);
            }
            // TypeMask isolates the type nibble. For example, Pit|Flag_Occupied = 2|512 = 514, and
            // 514 & 0xF = 2, which is Pit.
            if (tile!=null && ((tile.flags & CaveTiles.TypeMask)) == CaveTiles.Pit)
            {
                if (Entity.CheckPitFall())
                {
                    // The fall starts from the current height, and the return skips the push logic
                    // because this behavior has already been replaced.
                    Entity.SetBehavior(new Behavior_RockFalling(Entity, Entity.Transform.Position.Y));
                    return;
                }
            }

            int iPushTileX;
            int iPushTileZ;

            if (vPushDir != Vector3.Zero)
            {
                // Any change of direction restarts the count, so a push that switches from +X to
                // +Z needs a full 0.25 s again.
                if (vPushDir != vDstPushDir)
                {
                    fPushTime = 0;
                    vDstPushDir = vPushDir;
                }
                fPushTime += (float)elapsedTime.TotalSeconds;
                if (fPushTime >= k_fPushTime)
                {
                    // This gives the neighbouring tile. For example, Desc.x = 3 and vPushDir.X =
                    // -1 give iPushTileX = 2.
                    iPushTileX = Utils.RoundFloat(Entity.Desc.x + vPushDir.X);
                    iPushTileZ = Utils.RoundFloat(Entity.Desc.z+vPushDir.Z);

                    // A push toward a tile off the map is ignored. fPushTime keeps its value, so
                    // the roll happens on the first frame the target becomes valid while the push
                    // is still held.
                    if (iPushTileX >= 0 && iPushTileX < CaveInGame.GameData.CaveData.CaveSizeX &&
                        iPushTileZ >= 0 && iPushTileZ < CaveInGame.GameData.CaveData.CaveSizeZ)
                    {

                        // The rock may roll onto a tile that holds a miner. Any other occupant
                        // blocks the roll.
                        if (((CaveInGame.GameData.CaveData.GetTile(iPushTileX, iPushTileZ).entity is Miner) ||
                            !CaveInGame.GameData.CaveData.IsOccupied(iPushTileX, iPushTileZ)
                            )
                            )
                        {
                            // Credits the miner who pushed before the rock leaves this behavior.
                            this.Entity.OwnerID = iPusher;
                            Entity.SetBehavior(new Behavior_RockRoll(Entity, vPushDir));
                        }
                        
                    }

                    
                }
            }
            else
            {
                // A frame with no push resets the count, so a push must arrive every frame to
                // build up to k_fPushTime.
                fPushTime = 0;
                vDstPushDir = Vector3.Zero;
            }
            // Consumed each frame: HandleCollision has to set the direction again before the next
            // Update counts it.
            vPushDir = Vector3.Zero;
        }

        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
        {
            // Only miners driven by user input can push, and only rocks whose Desc.fParam4 is
            // below 9.
            if (collider.Entity is Miner && Entity.Desc.fParam4<9)
            {
                if (collider.Entity.Behavior is Behavior_MinerUserInput)
                {

                    Vector3 vPushVector = pt2 - pt1;
                    Vector3 vMinerPushDir = (collider.Entity.Behavior as Behavior_MinerUserInput).PushDir;

                    // Snaps the contact vector to its larger axis. For example, pt2-pt1 = (-30, 0,
                    // 5) becomes (-1, 0, 0). A tie goes to Z, and Math.Sign(0) is 0, so a zero
                    // vector stays zero.
                    if (Math.Abs(vPushVector.X) > Math.Abs(vPushVector.Z))
                    {
                        vPushVector.X = 1 * Math.Sign(vPushVector.X);
                        vPushVector.Y = 0;
                        vPushVector.Z = 0;
                        
                    }
                    else
                    {
                        vPushVector.X = 0;
                        vPushVector.Y = 0;
                        vPushVector.Z = 1 * Math.Sign(vPushVector.Z);
                    }
                    
                    // The push counts only when the contact side matches the miner's own PushDir.
                    // The pusher ID below is recorded either way.
                    if (vPushVector.X == vMinerPushDir.X && vPushVector.Z == vMinerPushDir.Z)
                    {
                        vPushDir = vMinerPushDir;
                    }

                    iPusher = collider.Entity.OwnerID;
                }
            }
            else if (collider.Entity is Rock && collider.Entity.Behavior is Behavior_RockIdle)
            {
                //collided with Rock...

                int iRockX = -1;
                int iRockZ = -1;

                // The other rock's position is mapped to a tile. If it lands on this rock's tile,
                // the two overlap and this rock crumbles.
                CaveInGame.GameData.CaveData.GetTilePosition(ref iRockX, ref iRockZ, collider.Entity.Transform.Position);

                if (iRockX == this.Entity.Desc.x && iRockZ == this.Entity.Desc.z)
                {
                    this.Entity.SetBehavior(new Behavior_RockCrumble(this.Entity));
                }
            }
            else if (collider.Entity is Steam)
            {
                //do nothing
            }
            else if (collider.Entity is Diamond)
            {
                //do nothing
            }
            else if (collider.Entity is Trigger)
            {
            }
            else if (collider.Entity is RockThrower || collider.Entity is Collapse)
            {
                // The timer reset runs after SetBehavior, so it only affects this behavior object.
                this.Entity.SetBehavior(new Behavior_RockCrumble(this.Entity));
                fPushTime = 0;
            }
            else
            {
                // Any other collider breaks the push in progress.
                fPushTime = 0;
            }


        }
    }
}
