/*
 * Runs a rock after it has been kicked. Each update it grows the rock back to full size, moves it
 * along its direction at ten tiles per second, and turns it idle with a "RockHit" event when the
 * next position would leave the cave grid. When it hits a miner who is not already dying, the
 * miner dies and the rock crumbles. When it hits any other solid entity, the rock is pushed back
 * and snapped to the first free tile from a fixed list of choices, or crumbles if none is free.
 * Ending the behavior resets the scale to 1.
 */
using Microsoft.Xna.Framework;
using System;

namespace CaveIn
{
    public class Behavior_RockKicked : Behavior
    {
        public Vector3 Dir
        {
            get { return vDir; }
            set { vDir = value; }
        }
        /// <summary>
        /// The direction is not normalized, so its length scales the speed. It starts as +Z unless
        /// a constructor or the Dir setter replaces it.
        /// </summary>
        Vector3 vDir = new Vector3(0, 0, 1);

        /// <summary>
        /// This constructor snaps the entity to the grid and uses +Z. The two-argument constructor
        /// below does neither snap nor check the direction it is given.
        /// </summary>
        public Behavior_RockKicked(Entity e)
            : base(e)
        {
            e.SnapToGridPosition(FullSize);
            vDir = Vector3.UnitZ;
        }

        public Behavior_RockKicked(Entity e, Vector3 _vDir)
            : base(e)
        {
            vDir = _vDir;
        }

        ~Behavior_RockKicked()
        {
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            // Writes the tile under the current position into Desc.x/z before moving.
            // HandleCollision later uses it as its last fallback tile.
            CaveInGame.GameData.CaveData.GetTilePosition(ref this.Entity.Desc.x, ref this.Entity.Desc.z, this.Entity.Transform.Position);
            float elapsedSeconds = (float)elapsedTime.TotalSeconds;
            Vector3 scale = this.Entity.Transform.Scale;
            // Grow-in at 4 units per second. For example, a scale of 0.5 reaches 1 after 0.125 s,
            // is clamped there, and is copied to all three axes.
            if (scale.X < 1.0f)
            {
                scale.X += elapsedSeconds * 4f;
                if (scale.X > 1) scale.X = 1;
                scale.Y = scale.X;
                scale.Z = scale.X;
                this.Entity.Transform.Scale = scale;
            }

            // For a unit direction at 1/60 s per frame, the step is sizeTile * 10 / 60, about one
            // sixth of a tile.
            this.Entity.MoveDir = vDir * CaveData.sizeTile * 10 * elapsedSeconds;

            Vector3 pos = this.Entity.Transform.Position;

            pos += this.Entity.MoveDir;

            int x = 0, z = 0;
            CaveInGame.GameData.CaveData.GetTilePosition(ref x, ref z, pos);

            // The candidate position is tested before it is committed. An out-of-grid step is
            // never applied, so the rock stops at its last in-grid position.
            if (x > CaveInGame.GameData.CaveData.CaveSizeX - 1 ||
                z > CaveInGame.GameData.CaveData.CaveSizeZ - 1 ||
                x < 0 ||
                z < 0)
            {
                this.Entity.SetBehavior(new Behavior_RockIdle(this.Entity));
                // The hit color is looked up by the rock's iParam4.
                BasicEventColor e = new BasicEventColor("RockHit", pos, EntityRenderer.ColorById[this.Entity.Desc.iParam4]);
                CaveInGame.GameData.Event(e);
            }
            else
            {
                this.Entity.Transform.Position = pos;
            }
        }

        public override void End(Behavior nextBehavior)
        {
            // Full scale is forced here so that a rock leaving this behavior mid grow-in is not
            // left shrunken.
            Vector3 scale = this.Entity.Transform.Scale;
            scale.X = 1;
            scale.Y = 1;
            scale.Z = 1;
            this.Entity.Transform.Scale = scale;

            base.End(nextBehavior);
        }

        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
        {
            // The dying check stops a miner who is already dying from being killed again. Such a
            // miner also does not stop the rock.
            if (collider.Entity is Miner && !(collider.Entity.Behavior is Behavior_MinerDeath))
            {
                collider.Entity.SetBehavior(new Behavior_MinerDeath(collider.Entity));
                this.Entity.SetBehavior(new Behavior_RockCrumble(this.Entity));
            }

            // Miners, passable entities, steam, diamonds and items do not block the rock. Any
            // other collider stops it.
            if (!(collider.Entity is Miner)
                && !(collider.Entity is PassableEntity) 
                && !(collider.Entity is Steam) 
                && !(collider.Entity is Diamond)
                && !(collider.Entity is Item))
            {
                // Shifts the rock by the contact offset pt2 - pt1 before the tile under it is
                // read.
                Vector3 pos = this.Entity.Transform.Position + (pt2 - pt1);

                this.Entity.Transform.Position = pos;

                int x = 0, z = 0;
                CaveInGame.GameData.CaveData.GetTilePosition(ref x, ref z, this.Entity.Transform.Position);

                // dir1 is the unit axis of the larger of |X| and |Z|, with ties going to X. dir2
                // is the other axis. For (0.8,0,0.6) this gives dir1=(1,0,0) and dir2=(0,0,1). A
                // zero component still gets sign -1: for (0,0,1), dir2 is (-1,0,0).
                Vector3 v = new Vector3(Math.Abs(vDir.X), Math.Abs(vDir.Y), Math.Abs(vDir.Z));

                Vector3 dir1 = new Vector3(v.X >= v.Z ? vDir.X > 0 ? 1 : -1 : 0, 0, v.X < v.Z ? vDir.Z > 0 ? 1 : -1 : 0);
                Vector3 dir2 = new Vector3(v.X < v.Z ? vDir.X > 0 ? 1 : -1 : 0, 0, v.X >= v.Z ? vDir.Z > 0 ? 1 : -1 : 0);

                // First choice is the next tile along the main axis from the pushed-back tile.
                if (!CaveInGame.GameData.CaveData.IsOccupied(x + Utils.RoundFloat(dir1.X), z + Utils.RoundFloat(dir1.Z)))
                {
                    this.Entity.SetBehavior(new Behavior_RockSnapToGrid(this.Entity, x + Utils.RoundFloat(dir1.X), z + Utils.RoundFloat(dir1.Z)));
                }
                else
                    if (Vector3.Dot(dir2, vDir) > 0.7f && !CaveInGame.GameData.CaveData.IsOccupied(x + Utils.RoundFloat(dir2.X), z + Utils.RoundFloat(dir2.Z)))
                    {
                        this.Entity.SetBehavior(new Behavior_RockSnapToGrid(this.Entity, x + Utils.RoundFloat(dir2.X), z + Utils.RoundFloat(dir2.Z)));
                    }
                    else
                        if (!CaveInGame.GameData.CaveData.IsOccupied(x, z))
                        {
                            this.Entity.SetBehavior(new Behavior_RockSnapToGrid(this.Entity, x, z));
                        }
                        else
                            if (!CaveInGame.GameData.CaveData.IsOccupied(this.Entity.Desc.x, this.Entity.Desc.z))
                            {
                                this.Entity.SetBehavior(new Behavior_RockSnapToGrid(this.Entity, this.Entity.Desc.x, this.Entity.Desc.z));
                            }
                            else
                            {
                                // All candidate tiles are occupied.
                                this.Entity.SetBehavior(new Behavior_RockCrumble(this.Entity));
                            }
            }
        }
    };
}
