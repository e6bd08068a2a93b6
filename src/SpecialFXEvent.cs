/*
 * Pairs a named event with a particle emitter. The name and an empty string go to BasicEvent, and
 * the emitter is kept in a public field.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace CaveIn
{
    /// <summary>
    /// Event for enabling/disabling particle emitter
    /// </summary>
    public class SpecialFXEvent : BasicEvent
    {
        public ParticleEmitter m_ParticleEmitter;

        public SpecialFXEvent(string strEventName, ParticleEmitter pm)
            : base(strEventName, "")
        {
            m_ParticleEmitter = pm;
        }
    }
}
