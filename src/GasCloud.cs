/*
 * Places a passable gas hazard whose sphere collider and green smoke emitter are sized from the
 * entity description. fParam4 is the diameter in tiles, defaulting to 3 when zero. fParam3 is an
 * optional lifetime in seconds, after which Update removes the particles and the entity itself.
 * Update also keeps the emitter in step with m_bSwitch, and OnRemoveFromWorld tears the emitter
 * down. Emitters are added and removed by raising SpecialFXEvent events.
 */
using System;
using Microsoft.Xna.Framework;

namespace CaveIn
{
  /* ------------------------------------------------------------
   * GasCloud
   *  Gas hazard. Produces toxic smoke.
   * 
   * ------------------------------------------------------------ */

  public class GasCloud : PassableEntity
  {
    /// <summary>
    /// The emitter last announced through AddEmitter, or null when none is live.
    /// </summary>
    private ParticleEmitter m_ParticleEmitter = null;
    
    private bool m_bOn = false;

    /// <summary>
    /// Remaining life in seconds, copied from fParam3. A value of zero or below means the cloud
    /// never expires.
    /// </summary>
    private float m_fLife = -1f;
    /// <summary>
    /// Requested particle state. Update calls ActivateParticles whenever this differs from m_bOn,
    /// so with these initial values the emitter is created on the first Update.
    /// </summary>
    private bool m_bSwitch = true;

    //--------------------------------------------------------------------------
    public GasCloud( EntityDesc entityDesc)
      : base(entityDesc)
    {
      if (Desc.fParam4 == 0f)
        Desc.fParam4 = 3f;

      // The radius is half the diameter in tiles times the tile size; the default of 3 gives 1.5
      // tiles.
      collider = Collider.CreateSphereCollider(this, (Desc.fParam4) * 0.5f * CaveData.sizeTile);
      m_fLife = Desc.fParam3;
    }

    //--------------------------------------------------------------------------
    public override void OnAddToWorld()
    {
      base.OnAddToWorld();
    }

    //--------------------------------------------------------------------------
    public override void OnRemoveFromWorld()
    {
      base.OnRemoveFromWorld();

      // just in case.
      ActivateParticles(false);
    }

    //--------------------------------------------------------------------------
    private void ActivateParticles( bool bActivate)
    {
      // Any existing emitter is removed first, so activating twice never leaves two emitters
      // running. Deactivating simply skips the creation step below.
      if (m_ParticleEmitter != null)
      {
        // kill the old one right away!
        SpecialFXEvent e = new SpecialFXEvent("RemoveEmitter", m_ParticleEmitter);
        CaveInGame.GameData.Event(e);

        m_ParticleEmitter = null;
      }

      if (bActivate)
      {
        // The start and end particles sit at opposite corners of a square matching the collider's
        // footprint, 10 units below the cloud, and both rise at 15.5 units.
        float fr = CaveData.sizeTile * Desc.fParam4 * 0.5f;
        Vector3 pos = Transform.Position;

        Particle particleStart = new Particle(
            new Vector3(pos.X - fr, pos.Y - 10f, pos.Z - fr),
            40f, 4f,
            new Vector4(0.2f, 1.0f, 0.0f, 0.25f),
            new Vector4(0.2f, 1.0f, 0.0f, 0.0f),
            Vector3.Up * 15.5f);

        Particle particleEnd = new Particle(
            new Vector3(pos.X + fr, pos.Y - 10f, pos.Z + fr),
            60f, 8.25f,
            new Vector4(0.2f, 1.0f, 0.0f, 0.25f),
            new Vector4(0.2f, 1.0f, 0.0f, 0.0f),
            Vector3.Up * 15.5f);

        m_ParticleEmitter = new ParticleEmitter(null,
            ParticleType.Smoke,
            9999999.0f,
            0.05f,
            particleStart,
            particleEnd
            );

        SpecialFXEvent e = new SpecialFXEvent("AddEmitter", m_ParticleEmitter);
        CaveInGame.GameData.Event(e);
      }
    }

    //--------------------------------------------------------------------------
    public override void Update(TimeSpan time, TimeSpan elapsedTime)
    {
      float dt = (float)elapsedTime.TotalSeconds;

      // Only a positive life counts down. Returning right after RemoveEntity keeps the removed
      // cloud from toggling particles or running base.Update.
      if (m_fLife > 0f)
      {
        m_fLife -= dt;
        if (m_fLife <= 0f)
        {
          ActivateParticles(false);
          CaveInGame.GameData.RemoveEntity(this);
          return;
        }
      }

      if (m_bSwitch != m_bOn)
      {
        // turn on if we need to
        m_bOn = m_bSwitch;
        ActivateParticles(m_bOn);
      }



      base.Update(time, elapsedTime);
    }
			
  }
}
