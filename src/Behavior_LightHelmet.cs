/*
 * A light entity is pinned to a miner's head bone each frame, and its ambient colour and radius
 * fade toward targets that game events set. LightsOn and LightsOff set the enabled target.
 * BlackOut sets the blackout target from its parameter. The rock-thrower events raise the light
 * and widen its radius. Start registers the handlers and End removes them, and End also removes
 * any particle emitter through a RemoveEmitter event. Between them, Update moves two 0-to-1
 * percentages toward their targets and derives the light from them.
 */
using System;
using Microsoft.Xna.Framework;

namespace CaveIn
{
    /// <summary>
    /// Aka the MinersClub behavior
    /// </summary>
    public class Behavior_LightHelmet : Behavior
    {
        /*-----------------------------------------------------------------------------
         * Constants.
         *---------------------------------------------------------------------------*/

        const float k_fNormalLightRadius = 600.0f;
        /// <summary>
        /// The radius reached at full blackout, whatever the normal radius is.
        /// </summary>
        const float k_fBlackOutLightRadius = 150.0f;
        /// <summary>
        /// While the rock thrower is in use, the normal radius becomes 600 * 1.5 = 900.
        /// </summary>
        const float k_fRockThrowerLightScale = 1.5f;
        /// <summary>
        /// This is used only in rock-thrower mode, where the light moves 12.5 * 2.5 = 31.25 units
        /// along the facing.
        /// </summary>
        const float k_fLightOffsetZ = 12.5f;
        /// <summary>
        /// In rock-thrower mode the light is raised by 66 * 2.75 - 66 = 115.5 units.
        /// </summary>
        const float k_fLightOffsetY = 66.0f;
        /// <summary>
        /// This scales frame time, so each percentage moves 0.75 per second and a full fade from 0
        /// to 1 takes about 1.33 seconds.
        /// </summary>
        const float k_fLightScale = 0.75f;
        /*-----------------------------------------------------------------------------
         * Defines.
         *---------------------------------------------------------------------------*/
        /*-----------------------------------------------------------------------------
         * Enums.
         *---------------------------------------------------------------------------*/
        /*-----------------------------------------------------------------------------
         * Member Variables.
         *---------------------------------------------------------------------------*/
        Miner m_AttachedPlayer;
        /// <summary>
        /// The Cur values are kept in [0,1] and the Dst values are only ever 0 or 1. All four start
        /// at 0, so the light stays off until a LightsOn event arrives.
        /// </summary>
        float m_fBlackOutCur;
        float m_fBlackOutDst;
        float m_fEnabledCur;
        float m_fEnabledDst;
        bool m_bRockThrower;

        ParticleEmitter m_ParticleEmitter;

        /*-----------------------------------------------------------------------------
         * Gets/Sets
         *---------------------------------------------------------------------------*/

        /*-----------------------------------------------------------------------------
         * Ctor/Dtor.
         *---------------------------------------------------------------------------*/
        public Behavior_LightHelmet(Entity e, Miner player)
            : base(e)
        {
            // The cast throws unless the entity is a Light. Update overwrites the radius and
            // ambient colour every frame.
            m_AttachedPlayer = player;
            Light light = (Light)e;
            light.AmbientColor = new Microsoft.Xna.Framework.Color(0, 0, 0, 0);
            light.Color = new Microsoft.Xna.Framework.Color(255, 255, 255, 255);
            light.Radius = 0.0f;     // this is overridden anyway
        }
		
        ~Behavior_LightHelmet() { }

        /*-----------------------------------------------------------------------------
         * Override Methods.
         *---------------------------------------------------------------------------*/
        override public void Start(Behavior lastBehavior) 
        { 
            // End passes new EventHandler objects for these same methods on the same object. .NET
            // delegates built that way compare equal.
            CaveInGame.GameData.RegisterEvent("LightsOn", new EventHandler(OnLightsOn));
            CaveInGame.GameData.RegisterEvent("LightsOff", new EventHandler(OnLightsOff));
            CaveInGame.GameData.RegisterEvent("BlackOut", new EventHandler(OnBlackOut));
            CaveInGame.GameData.RegisterEvent("RockThrowerInUse", new EventHandler(OnRockThrowerInUse));
            CaveInGame.GameData.RegisterEvent("RockThrowerNotInUse", new EventHandler(OnRockThrowerNotInUse));
        }

        override public void End(Behavior nextBehavior) 
        { 
            CaveInGame.GameData.UnregisterEvent("LightsOn", new EventHandler(OnLightsOn));
            CaveInGame.GameData.UnregisterEvent("LightsOff", new EventHandler(OnLightsOff));
            CaveInGame.GameData.UnregisterEvent("BlackOut", new EventHandler(OnBlackOut));
            CaveInGame.GameData.UnregisterEvent("RockThrowerInUse", new EventHandler(OnRockThrowerInUse));
            CaveInGame.GameData.UnregisterEvent("RockThrowerNotInUse", new EventHandler(OnRockThrowerNotInUse));
            // After the emitter is nulled, Update stops moving it.
            if (m_ParticleEmitter != null)
            {
                SpecialFXEvent e = new SpecialFXEvent("RemoveEmitter", m_ParticleEmitter);
                CaveInGame.GameData.Event(e);
                m_ParticleEmitter = null;
            }
        }

        override public void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            Light _light = (Light)Entity;
            Vector3 _vLightPos;

            // fix our position
            _vLightPos = new Vector3();
            // The local offset (0, 190, 45) is carried through the miner's bone 10 matrix, so the
            // light follows that bone's animation.
            _vLightPos = Vector3.Transform(new Vector3(0.0f, 190.0f, 45.0f), m_AttachedPlayer.Bones[10]);
            if (m_bRockThrower)
            {
                _vLightPos += m_AttachedPlayer.FaceDir * k_fLightOffsetZ * 2.5f;
                _vLightPos.Y += ((k_fLightOffsetY * 2.75f) )- k_fLightOffsetY;
            }
            Entity.Transform.Position = _vLightPos;
            Entity.FaceDir = m_AttachedPlayer.FaceDir;

            float _elapsedSec = (float)elapsedTime.TotalSeconds * k_fLightScale;

            // update our blacking-out percent
            if (m_fBlackOutDst == 1.0f)
            {
                m_fBlackOutCur += _elapsedSec;
            }
            else
            {
                m_fBlackOutCur -= _elapsedSec;
            }
            // update our enabling percent
            if (m_fEnabledDst == 1.0f)
            {
                m_fEnabledCur += _elapsedSec;
            }
            else
            {
                m_fEnabledCur -= _elapsedSec;
            }
            // bounds check
            if (m_fBlackOutCur > 1.0f) m_fBlackOutCur = 1.0f;
            if (m_fBlackOutCur < 0.0f) m_fBlackOutCur = 0.0f;
            if (m_fEnabledCur > 1.0f) m_fEnabledCur = 1.0f;
            if (m_fEnabledCur < 0.0f) m_fEnabledCur = 0.0f;

            // update our light based on these percents
            _light.AmbientColor = new Microsoft.Xna.Framework.Color(Vector4.Lerp(Vector4.Zero, Vector4.One, m_fEnabledCur));
            float _radius = k_fNormalLightRadius;
            if (m_bRockThrower) _radius *= k_fRockThrowerLightScale;
            // Example: with blackout at 0.5, the radius is lerp(600, 150, 0.5) = 375. With enabled
            // at 0.5, the final radius is about 187.5. When fully off the radius is 0.0001, not 0.
            float _lR = MathHelper.Lerp(_radius, k_fBlackOutLightRadius, m_fBlackOutCur);
            _light.Radius = MathHelper.Lerp(0.0001f, _lR, m_fEnabledCur);

            if (m_ParticleEmitter != null)
            {
                m_ParticleEmitter.MinParticle.Position = _vLightPos;
                m_ParticleEmitter.MaxParticle.Position = _vLightPos;
            }

            // Only the first light in Light.Lights draws a flare. The Count test keeps the index
            // valid when the list is empty.
            if (Light.Lights.Count > 0 && _light == Light.Lights[0]) {
                _light.RenderFlare = true;
            } else {
                _light.RenderFlare = false;
            }
        }

        private void OnLightsOn(Event e)
        {
            m_fEnabledDst = 1.0f;
            return;
        }

        private void OnLightsOff(Event e)
        {
            m_fEnabledDst = 0.0f;
            return;
        }

        private void OnBlackOut(Event e)
        {
            BasicEvent _event = (BasicEvent)e;
            // The event must be a BasicEvent. Any parameter other than "On", including null,
            // clears the blackout target.
            if (_event.Param == "On")
            {
                m_fBlackOutDst = 1.0f;
            }
            else
            {
                m_fBlackOutDst = 0.0f;
            }
            return;
        }

        private void OnRockThrowerInUse(Event e)
        {
            m_bRockThrower = true;
            return;
        }

        private void OnRockThrowerNotInUse(Event e)
        {
            m_bRockThrower = false;
            return;
        }
    }
}
