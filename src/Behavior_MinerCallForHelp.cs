/*
 * Holds a trapped miner in place, waving, until it is rescued or killed. The constructor faces it
 * toward +Z, snaps it to the grid, makes its collider static and arms a random cry timer. Start
 * claims the cave cell, plays the looping "Wave" animation and listens for "PlayerExit". Update
 * counts the timer down to raise "MinerCallForHelp" events and turns the miner toward the camera's
 * look-at point. Contact with a Miner rescues it, while a Rock or a player exit kills it. End
 * frees the cell and, when the next behavior is death, raises "MinerDeath" and counts a casualty.
 */
using System;
using Microsoft.Xna.Framework;
using SkinnedModel;

namespace CaveIn
{
    public class Behavior_MinerCallForHelp : Behavior
    {
        const float k_fMinNextCryTimer = 10.0f;
        const float k_fNextCryTimer = 20.0f;

        /// <summary>
        /// Seconds until the next call for help, set by SetNextCry and counted down in Update.
        /// </summary>
        float m_fNextCry;

        public Behavior_MinerCallForHelp(Entity e)
            : base(e)
        {
            // Face the camera.
            Vector3 dir = e.FaceDir;
            dir.X = 0.0f;
            dir.Y = 0.0f;
            dir.Z = 1.0f;
            e.FaceDir = dir;
            e.DestFaceDir = dir;

            // Snap to grid.
            Entity.SnapToGridPosition(0.0f);

            SetNextCry();

            if (null != Entity.Collider)
            {
                Entity.Collider.Static = true;
            }
        }

        ~Behavior_MinerCallForHelp()
        {
        }

        public override void Start(Behavior lastBehavior)
        {
            // The cell is claimed only if this entity does not already occupy it at its Desc x,z
            // position.
            if (false == CaveInGame.GameData.CaveData.AmIOccupying(Entity.Desc.x, Entity.Desc.z, Entity))
            {
                CaveInGame.GameData.CaveData.SetOccupied(Entity, true);
            }

            Miner miner = Entity as Miner;
            miner.SetAnimation("Wave", true);
            miner.AnimationPlayer.AnimationSpeed = 1.0;

            // The handler registered here is unregistered in End, so it is live only while this
            // behavior is active.
            CaveInGame.GameData.RegisterEvent("PlayerExit", new EventHandler(OnPlayerExit));
        }

        public override void End(Behavior nextBehavior)
        {
            CaveInGame.GameData.UnregisterEvent("PlayerExit", new EventHandler(OnPlayerExit));

            // Clear occupied
            if (CaveInGame.GameData.CaveData.AmIOccupying(Entity.Desc.x, Entity.Desc.z, Entity))
            {
                CaveInGame.GameData.CaveData.SetOccupied(Entity, false);
            }

            Miner miner = Entity as Miner;
            miner.AnimationPlayer.AnimationSpeed = 1.0;

            // Only a switch to Behavior_MinerDeath counts as a casualty; the rescue path's
            // spin-out does not.
            if (nextBehavior is Behavior_MinerDeath)
            {
                // Miner Death event.
                Vector3 pos = new Vector3(Entity.Transform.Position.X, Entity.Transform.Position.Y + 100, Entity.Transform.Position.Z);
                BasicEvent eve = new BasicEvent("MinerDeath", pos, "");
                CaveInGame.GameData.Event(eve);

                CaveInGame.GameData.AddCasualty();
            }
        }

        internal void SetNextCry()
        {
            float fDiff = k_fMinNextCryTimer;
            // Picks a delay from 10 up to, but not including, 20 seconds: 10 plus a NextDouble
            // value in [0,1) times 10.
            m_fNextCry = k_fMinNextCryTimer + (float)CaveInGame.GameData.Random.NextDouble() * fDiff;
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            Miner miner = Entity as Miner;

            m_fNextCry -= (float)elapsedTime.TotalSeconds;

            // Any overshoot below zero is discarded, since SetNextCry overwrites the timer rather
            // than adding to it.
            if (m_fNextCry <= 0.0f)
            {
                Vector3 pos = new Vector3(Entity.Transform.Position.X, Entity.Transform.Position.Y + 100, Entity.Transform.Position.Z);
                BasicEvent eve = new BasicEvent("MinerCallForHelp", pos, "");
                CaveInGame.GameData.Event(eve);

                SetNextCry();
            }

            // Turn to face camera.
            Vector3 faceDir = CaveInGame.Camera.LookAt - Entity.Transform.Position;
            float fSqrLen = faceDir.LengthSquared();
            // A zero-length direction cannot be divided by its length, so it falls back to +Z, the
            // same facing the constructor sets.
            if (fSqrLen == 0.0f)
            {
                faceDir = Vector3.UnitZ;
            }
            else
            {
                // Dividing by the length makes it unit length at any distance.
                float fLen = (float)Math.Sqrt(fSqrLen);
                faceDir.X = faceDir.X / fLen;
                faceDir.Y = faceDir.Y / fLen;
                faceDir.Z = faceDir.Z / fLen;
            }

            // Both the current and target facing are set, and the transform is rebuilt at once, so
            // the turn is immediate rather than gradual.
            Entity.FaceDir = faceDir;
            Entity.DestFaceDir = faceDir;
            Entity.UpdateTransformToFacing();
        }

        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
        {
            if (collider.Entity is Miner)
            {
                BasicEvent eve = new BasicEvent("MinerRescue", Entity.Transform.Position, "");
                CaveInGame.GameData.Event(eve);

                // A rescue is recorded and awards 500 points before the miner leaves through the
                // spin-out behavior.
                CaveInGame.GameData.MinerRescue();
                CaveInGame.GameData.GainPoints(500);

                Entity.SetBehavior(new Behavior_MinerSpinOutOfWorld(Entity));
            }
            else if (collider.Entity is Rock)
            {
                Entity.SetBehavior(new Behavior_MinerDeath(Entity));
            }
        }

        public void OnPlayerExit(Event e)
        {
            // A player leaving the level kills every miner still in this behavior, which in turn
            // raises "MinerDeath" through End.
            Entity.SetBehavior(new Behavior_MinerDeath(Entity));
        }
    }
}
