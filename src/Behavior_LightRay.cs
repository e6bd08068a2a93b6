/*
 * Keeps a light entity hovering above a LightRay and fades it on and off in response to game
 * events. Start registers handlers for LightsOn, LightsOff and BlackOut, and End removes them. The
 * handlers only set target values. Update moves the current values toward those targets at a fixed
 * rate, clamps them to 0..1 and turns them into the light's ambient colour and radius. The entity
 * must be a Light, since both the constructor and Update cast it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CaveIn
{
   public class Behavior_LightRay : Behavior
   {
      private const float k_fNormalLightRadius     = 800.0f;
      private const float k_fBlackOutLightRadius   = 150.0f;
      private const float k_fRockThrowerLightScale = 1.5f;
      private const float k_fLightOffsetZ          = 0.0f;
      private const float k_fLightOffsetY          = 200.0f;
      private const float k_fLightScale            = 0.75f;    // asymptotic

      /// <summary>
      /// Current and target blackout strength; the target is set to exactly 1 or 0, and Update
      /// moves the current value toward it.
      /// </summary>
      private float m_fBlackOutCur;    // on/off, fade strength, etc
      private float m_fBlackOutDst;

      private float m_fEnabledCur;     // on/off, fade strength, etc
      private float m_fEnabledDst;

      private LightRay m_Attached;

      private ParticleEmitter m_ParticleEmitter = null;

      /// <summary>
      /// The light starts black with zero radius, and both targets default to 0, so it stays dark
      /// until a LightsOn event arrives.
      /// </summary>
      public Behavior_LightRay(Entity e, LightRay lightRay)
         : base(e)
      {
         m_Attached = lightRay;

         Light l = (Light)e;

         l.AmbientColor = new Color(0, 0, 0, 0);
         l.Color = new Color(255, 255, 255, 255);
         l.Radius = 0.0f;
         l.Priority = 1;
      }

      ~Behavior_LightRay() { }


      public override void Start(Behavior lastBehavior)
      {
         CaveInGame.GameData.RegisterEvent("LightsOn", OnLightsOn);
         CaveInGame.GameData.RegisterEvent("LightsOff", OnLightsOff);
         CaveInGame.GameData.RegisterEvent("BlackOut", OnBlackOut);
      }

      public override void End(Behavior nextBehavior)
      {
         CaveInGame.GameData.UnregisterEvent("LightsOn", OnLightsOn);
         CaveInGame.GameData.UnregisterEvent("LightsOff", OnLightsOff);
         CaveInGame.GameData.UnregisterEvent("BlackOut", OnBlackOut);

         // If an emitter is held, it is removed through a RemoveEmitter event before the reference
         // is dropped.
         if (m_ParticleEmitter != null)
         {
            SpecialFXEvent ev = new SpecialFXEvent("RemoveEmitter", m_ParticleEmitter);
            CaveInGame.GameData.Event(ev);
            m_ParticleEmitter = null;
         }
      }

      public override void Update(TimeSpan time, TimeSpan elapsedTime)
      {
         Vector3 lightPos = new Vector3();

         // stay above the ray
         lightPos = m_Attached.Transform.Position;
         lightPos += m_Attached.FaceDir * k_fLightOffsetZ;
         lightPos.Y += k_fLightOffsetY;
         this.Entity.Transform.Position = lightPos;
         this.Entity.FaceDir = m_Attached.FaceDir;

         // update states
         float fScale = (float)elapsedTime.TotalSeconds * k_fLightScale;
         // Both fades move by 0.75 per second, so a full 0-to-1 change takes about 1.33 seconds;
         // any target other than exactly 1 counts as 0.
         if (m_fBlackOutDst == 1.0f)
            { m_fBlackOutCur += fScale; }
         else
            { m_fBlackOutCur -= fScale; }

         if (m_fEnabledDst == 1.0f)
            { m_fEnabledCur += fScale; }
         else
            { m_fEnabledCur -= fScale; }

         if (m_fBlackOutCur > 1.0f) {m_fBlackOutCur = 1.0f;}
         if (m_fBlackOutCur < 0.0f) {m_fBlackOutCur = 0.0f;}
         
         if (m_fEnabledCur > 1.0f) { m_fEnabledCur = 1.0f; }
         if (m_fEnabledCur < 0.0f) { m_fEnabledCur = 0.0f; }

         Light l = (Light)this.Entity;
         l.AmbientColor = new Color(Vector4.Lerp(new Vector4(0.0f, 0.0f, 0.0f, 0.0f), new Vector4(1.0f, 1.0f, 1.0f, 1.0f), m_fEnabledCur));
         
         // Example: fully enabled with no blackout gives 800, full blackout gives 150 and half
         // blackout gives 475; at half enabled these halve again, to about 400, 75 and 237.5. The
         // 0.0001 floor keeps the radius above zero when the light is off.
         float fFullRadius = k_fNormalLightRadius;
         float fTargetRadius = MathHelper.Lerp(fFullRadius, k_fBlackOutLightRadius, m_fBlackOutCur);
         l.Radius = MathHelper.Lerp(0.0001f, fTargetRadius, m_fEnabledCur);

         if (m_ParticleEmitter != null)
         {
            m_ParticleEmitter.MinParticle.Position = lightPos;
            m_ParticleEmitter.MaxParticle.Position = lightPos;
         }

      }

      private void OnLightsOn(Event e)
      {
         m_fEnabledDst = 1.0f;
      }
      private void OnLightsOff(Event e)
      {
         m_fEnabledDst = 0.0f;
      }

      private void OnBlackOut(Event e)
      {
         BasicEvent be = (BasicEvent)e;
         // Any Param other than "On" ends the blackout.
         if (be.Param == "On") { m_fBlackOutDst = 1.0f; return; }
         m_fBlackOutDst = 0.0f;
      }
   }
}
