using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace CaveIn
{
     /// <summary>
    /// Summary description for LightRay
    /// </summary>
    public class LightRay : Entity
    {
        /// <summary>
        /// Created only for non-ceiling rays in OnAddToWorld and released in OnRemoveFromWorld;
        /// stays null for ceiling rays.
        /// </summary>
        ParticleEmitter m_ParticleEmitter;

        /// <summary>
        /// Only set for ceiling rays; null otherwise or when CreateEntity does not return a Light.
        /// </summary>
        Light m_Light;
        bool bCeiling = true;

        public LightRay(EntityDesc entityDesc)
            : base(entityDesc)
        {

            desc = entityDesc;
           
            //a ceiling LightRay marks that we also need a light
            bCeiling = (desc.iParam1 == 0);

            if (bCeiling)
            {
                EntityDesc lightDesc = new EntityDesc();
                lightDesc.x = entityDesc.x;
                lightDesc.y = entityDesc.y;
                lightDesc.z = entityDesc.z;
                lightDesc.type = EntityType.Light;
                // The three 255 parameters are passed to the new light as its first three
                // parameters, with the fourth set to 0.
                lightDesc.iParam1 = 255;
                lightDesc.iParam2 = 255;
                lightDesc.iParam3 = 255;
                lightDesc.iParam4 = 0;

                m_Light = CaveInGame.GameData.CreateEntity(lightDesc) as Light;
                
                //Tell the light to follow us
                if (m_Light != null)
                    m_Light.SetBehavior(new Behavior_LightRay(m_Light, this));

            }
            
        }

        public override void OnAddToWorld()
        {
            base.OnAddToWorld();


            //only the non-ceiling rays emit dust
            if (!bCeiling)
            {
                //dust particles
                Vector3 pos = Transform.Position;

               
                    // Dust spawns in a box from X-24 to X+110 and height 0 to 90, offset 32 along
                    // Z from the ray.
                    Particle pmin = new Particle(new Vector3(pos.X-24.0f, 0, pos.Z+32.0f),
                                                        80,
                                                        6,
                                                        new Vector4(0.9f, 0.9f, 0.9f, 0.3f),
                                                        new Vector4(0.9f, 0.6f, 0.1f, 0.0f),
                                                        new Vector3(0, 0, 0));

                    Particle pmax = new Particle(new Vector3(pos.X+110, 90, pos.Z+32.0f),
                                                        110,
                                                        12,
                                                        new Vector4(1.0f, 1.0f, 1.0f, 0.3f),
                                                        new Vector4(0.9f, 0.6f, 0.1f, 0.0f),
                                                        new Vector3(0, 0, 0));




                    // The very long emitter life keeps the dust running until the ray leaves the
                    // world and removes it.
                    m_ParticleEmitter = new ParticleEmitter(null, ParticleType.Fuzz, 9.999999E+6f, .1f, pmin, pmax);

                    SpecialFXEvent e = new SpecialFXEvent("AddEmitter", m_ParticleEmitter);
                    CaveInGame.GameData.Event(e);
                

            }
            
        }

        public override void OnRemoveFromWorld()
        {
            base.OnRemoveFromWorld();
            if (m_ParticleEmitter != null)
            {
                SpecialFXEvent e = new SpecialFXEvent("RemoveEmitter", m_ParticleEmitter);
                CaveInGame.GameData.Event(e);
                // Cleared so a second removal does not send RemoveEmitter twice.
                m_ParticleEmitter = null;
            }


        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {

            base.Update(time, elapsedTime);
        }

        public override void Render(EntityRenderer renderer)
        {
            if (bCeiling)
            {
                //For ceiling effects, we want to fade towards the camera
                //so we set the translation part of the matrix to be that of our pos
                //this way our cube (x,y, and z all equal one) is always centered on us
                //but all we DO is orient to the camera cause the rotation part of the 
                //matrix is constant
                Matrix m = CaveInGame.Camera.InverseView;
                // Only the translation is replaced, so the camera's rotation is kept and the quad
                // always faces the viewer.
                m.Translation = Transform.Position;

                renderer.AddRenderTask(RenderTypes.LightRay1, desc, m);
            }
            else{
                renderer.AddRenderTask(RenderTypes.LightRay2, desc, Transform.Matrix);
                // Floor rays also draw the cave exit at the same transform.
                renderer.AddRenderTask(RenderTypes.CaveExit, desc, Transform.Matrix);
            }

            base.Render(renderer);
        }
    }
}
