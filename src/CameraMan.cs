/*
 * A camera entity that drives the shared game camera on every update. It fixes the field of view
 * at 60 degrees and takes look-at and position from its own LookAt and transform, both offset by a
 * shake vector. While in the world it listens for "CameraShake" events. Each event sets the shake
 * vector to 12 units along +Y whenever the random value is positive, because the vector has only a
 * Y part before normalizing.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;

namespace CaveIn
{
    public class CameraMan : Entity
    {
        public Camera GameCamera
        {
            get { return CaveInGame.Camera; }
        }

        public Vector3 LookAt
        {
            get { return m_vLookAt; }
            set { m_vLookAt = value; }
        }

        private Vector3 m_vShake = Vector3.Zero;
        private Vector3 m_vLookAt = Vector3.UnitZ;

        public CameraMan(EntityDesc entityDesc)
            : base(entityDesc)
        {
            desc = entityDesc;
        }

        public override void OnAddToWorld()
        {
            CaveInGame.GameData.RegisterEvent("CameraShake", new EventHandler(OnCameraShake));
            base.OnAddToWorld();
        }

        public override void OnRemoveFromWorld()
        {
            CaveInGame.GameData.UnregisterEvent("CameraShake", new EventHandler(OnCameraShake));
            base.OnRemoveFromWorld();
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            base.Update(time, elapsedTime);

            CaveInGame.Camera.FOV = Utils.DegreesToRadians(60.0f);
            CaveInGame.Camera.LookAt = LookAt + m_vShake;
            CaveInGame.Camera.ViewPosition = this.Transform.Position + m_vShake;

            // Multiplying by -(1 - dt) flips the shake's sign and damps it every frame. At 60 fps
            // each frame keeps about 98.3%, so the amplitude halves in about 41 frames. A step of
            // one second or more zeroes it.
            m_vShake *= -(1.0f - Math.Min((float)elapsedTime.TotalSeconds, 1.0f));
        }

        public override void Render(EntityRenderer renderer)
        {
        }

        public void OnCameraShake(Event e)
        {
            Vector3 vShake = new Vector3(0,
                                         (float)CaveInGame.GameData.Random.NextDouble() * MathHelper.TwoPi,
                                         0);
            vShake.Normalize();
            m_vShake = vShake * 12.0f;
        }
    }
}
