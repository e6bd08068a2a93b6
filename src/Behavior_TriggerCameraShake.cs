/*
 * On each trigger it raises the "CameraShake" and "CaveQuake" events. When the third float
 * parameter of the description is positive, it also calls SetTimer with that value; at zero or
 * below it does nothing more.
 */
using Microsoft.Xna.Framework;

namespace CaveIn
{
    public class Behavior_TriggerCameraShake : Behavior_TriggerBased
    {
        float m_fFreq;

        public Behavior_TriggerCameraShake(Entity e)
            : base(e)
        {
            m_fFreq = Entity.Desc.fParam3;
        }

        ~Behavior_TriggerCameraShake()
        {
        }

        public override void OnTrigger()
        {
            Event evt = new Event("CameraShake");
            CaveInGame.GameData.Event(evt);
            Event evt2 = new Event("CaveQuake");
            CaveInGame.GameData.Event(evt2);

            if (m_fFreq > 0.0f)
            {
                SetTimer(m_fFreq);
            }
        }
    }
}
