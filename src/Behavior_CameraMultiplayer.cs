/*
 * Keeps a camera entity framing two tracked entities. Each update aims it at their midpoint,
 * clamps that point to the cave bounds, and raises the camera as they move apart. While active it
 * listens for "PlayerDeath" events, and each death drops that owner's entities from the tracked
 * list. Once one entity is left, the camera hands over to a win behavior in battle mode or a
 * follow behavior otherwise. Start registers the handler and End unregisters it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace CaveIn
{
    public class Behavior_CameraMultiplayer : Behavior
    {
        /// <summary>
        /// Tracked targets, filled with exactly two entities by the constructor and shrunk only by
        /// RemoveDeadTargets.
        /// </summary>
        List<Entity> m_EntityList = new List<Entity>();
        /// <summary>
        /// Fixed backward offset along +Z from the look-at point to the camera.
        /// </summary>
        private float m_Dist = 250.0f;
        private float m_Height = 350.0f;

        public Behavior_CameraMultiplayer(Entity e, Entity e1, Entity e2)
            : base(e)
        {
            m_EntityList.Add(e1);
            m_EntityList.Add(e2);
        }

        ~Behavior_CameraMultiplayer()
        {
        }

        public override void Start(Behavior lastBehavior)
        {
            // Register the player death event handler.
            CaveInGame.GameData.RegisterEvent("PlayerDeath", new EventHandler(OnPlayerDeath));
        }

        public override void End(Behavior nextBehavior)
        {
            CaveInGame.GameData.UnregisterEvent("PlayerDeath", new EventHandler(OnPlayerDeath));
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            if (m_EntityList.Count == 0)
            {
                return;
            }

            CameraMan cameraMan = Entity as CameraMan;

            // Separation between the two targets, used below only in the horizontal plane to scale
            // the camera height.
            Vector3 delta = (m_EntityList[0].Transform.Position - m_EntityList[1].Transform.Position);
            Vector3 lookat = (m_EntityList[0].Transform.Position + m_EntityList[1].Transform.Position) * 0.5f;

            delta.Y = 0.0f;
            float lenSqr = delta.LengthSquared();

            // Clamp camera
            float dx = CaveInGame.GameData.CaveData.CaveSizeX * CaveData.sizeTile * 0.5f;
            // dx is half the cave width. For narrow caves the bounds collapse toward it: with
            // CaveSizeX of 4, (4-3) tiles is below dx, so xmax becomes dx, two tiles.
            float xmin = Math.Min(216.0f, dx);
            float xmax = Math.Max((CaveInGame.GameData.CaveData.CaveSizeX - 3) * CaveData.sizeTile, dx);
            lookat.X = Math.Min(Math.Max(xmin, lookat.X), xmax);
            lookat.Y = 0.0f;
            // Z stays within 0 to (CaveSizeZ-4) tiles and is then pushed 40 units further along
            // +Z.
            lookat.Z = Math.Min(Math.Max(0, lookat.Z), (CaveInGame.GameData.CaveData.CaveSizeZ - 4) * CaveData.sizeTile) + 40.0f;

            // Height grows with the square of the separation. At 900 units apart (810000 squared)
            // it adds 300, giving 650; at 450 apart it adds 75.
            float y = 300.0f * (lenSqr / 810000.0f);

            m_Height = 350.0f + y;

            cameraMan.LookAt = lookat;

            // The camera sits m_Height above and m_Dist behind the look-at point. It is clamped
            // again, with Z allowed up to the full cave depth.
            lookat = lookat + new Vector3(0.0f, m_Height, m_Dist);
            lookat.X = Math.Min(Math.Max(xmin, lookat.X), xmax);
            lookat.Z = Math.Min(Math.Max(0, lookat.Z), CaveInGame.GameData.CaveData.CaveSizeZ * CaveData.sizeTile);

            // Position.
            cameraMan.Transform.Position = lookat;
        }

        internal void RemoveDeadTargets(int iDeadOwner)
        {
            // Matches are collected first and removed afterwards, because removing from a List
            // inside its own foreach throws InvalidOperationException.
            List<Entity> removeList = new List<Entity>();
            foreach (Entity e in m_EntityList)
            {
                if (e.OwnerID == iDeadOwner)
                {
                    removeList.Add(e);
                }
            }
            foreach (Entity e in removeList)
            {
                m_EntityList.Remove(e);
            }
        }

        private void OnPlayerDeath(Event e)
        {
            // Treats the death event as a BasicEventInt whose Param is the dead player's owner ID.
            BasicEventInt eve = e as BasicEventInt;
            RemoveDeadTargets(eve.Param);

            if (m_EntityList.Count == 1)
            {
                if (CaveInGame.GameData.IsBattleMode())
                {
                    CameraMan cameraMan = Entity as CameraMan;
                    Behavior_CameraPlayerWin behaviorWin = new Behavior_CameraPlayerWin(Entity, m_EntityList[0]);
                    // Starting the blend from the current look-at and position lets the win camera
                    // move on from where this camera is.
                    behaviorWin.BlendFrom(cameraMan.LookAt, cameraMan.Transform.Position);
                    Entity.SetBehavior(behaviorWin);
                }
                else
                {
                    Entity.SetBehavior(new Behavior_CameraFollow(Entity, m_EntityList[0]));
                }
            }
        }
    }
}
