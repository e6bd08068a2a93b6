/*
 * Implements a turret entity that a player uses to fire rocks. The constructor turns the
 * descriptor angle into a base rotation and a cardinal play direction, and spawns a use trigger on
 * the tile behind the turret. It also claims the turret's own cave tile, which it frees when
 * removed. RotateTurret moves an offset within ±90 degrees of the base angle. ShootRock spawns a
 * half-size rock 36 units along the turret direction, then waits half a second before it fires
 * again. InUse raises start and stop events and publishes the play direction.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;

namespace CaveIn
{
    public class RockThrower : Entity
    {
        /// <summary>
        /// World matrices handed to the renderer: two copies of the entity matrix and one for the
        /// rotated barrel.
        /// </summary>
        private Matrix[] bones = new Matrix[3];

        private const float kCoolDownTime = 0.5f;

        /// <summary>
        /// Turret offset from m_InitRotation, in radians, clamped to ±pi/2.
        /// </summary>
        float m_Rotation;
        float m_InitRotation;

        bool bInUse = false;
        float m_fCoolDown = 0;
        /// <summary>
        /// Direction the player faces while using the turret.
        /// </summary>
        Vector3 m_PlayDir = Vector3.UnitZ;

        public bool InUse
        {
            // Events fire only on a real change, so setting the same value twice raises no
            // duplicate start or stop.
            set
            {
                if (bInUse != value)
                {
                    bInUse = value;
                    if (bInUse)
                    {
                        CaveInGame.GameData.PlayDirection = m_PlayDir;
                        Event e = new Event("RockThrowerStart");
                        CaveInGame.GameData.Event(e);
                    }
                    else
                    {
                        Event e2 = new Event("RockThrowerStop");
                        CaveInGame.GameData.Event(e2);
                    }
                }
            }
            get
            {
                return bInUse;
            }
        }

        public float TurretRotation
        {
            get
            {
                return m_InitRotation + m_Rotation;
            }
        }

        /// <summary>
        /// Clamps after adding; for example, an offset of 1.5 plus 0.2 gives 1.7, which is held at
        /// pi/2 (about 1.571).
        /// </summary>
        public void RotateTurret(float amt)
        {
            m_Rotation += amt;

            if (m_Rotation > MathHelper.PiOver2)
            {
                m_Rotation = MathHelper.PiOver2;
            }
            if (m_Rotation < -MathHelper.PiOver2)
            {
                m_Rotation = -MathHelper.PiOver2;
            }

        }

        public void ShootRock()
        {
            //don't allow shooting within cooldown period
            if (m_fCoolDown > 0)
            {
                // The cooldown counts down in Update and may go negative; any value at or below 0
                // allows a shot.
                return;
            }

            //create rock from position of the rockthrower
            Entity e = CaveInGame.GameData.CreateRock(Desc.x, Desc.z, -1, 3);
            // This assumes CreateRock always returns an entity whose behavior is
            // Behavior_RockShot. Any other behavior makes rockShot null here.
            Behavior_RockShot rockShot = e.Behavior as Behavior_RockShot;
            rockShot.Dir = GetTurretDirection();
            //set direction of rock using turretwith an offset
            Vector3 p = e.Transform.Position;
            // Moves the rock 36 units ahead along the same direction it will travel, so it starts
            // in front of the turret.
            p += GetTurretDirection() * 36.0f;
            e.Transform.Position = p;

            Vector3 s = e.Transform.Scale;
            // The shot rock is drawn and collides at half size.
            s.X = 0.5f;
            s.Y = 0.5f;
            s.Z = 0.5f;
            e.Transform.Scale = s;

            //set cool = 0.5f
            Event evt = new Event("RockThrowerShoot");
            CaveInGame.GameData.Event(evt);
            m_fCoolDown = kCoolDownTime;
        }

        /// <summary>
        /// Rotates +Z about Y by the total turret angle. At pi/2 the direction is (1,0,0).
        /// </summary>
        public Vector3 GetTurretDirection()
        {
            Vector3 v = new Vector3(0, 0, 1);

            Matrix mat = Matrix.CreateRotationY(TurretRotation);

            v = Vector3.Transform(v, mat);

            return v;
        }

        public RockThrower(EntityDesc entityDesc)
            : base(entityDesc)
        {
            desc = entityDesc;

            SetBehavior(new Behavior_RockThrowerIdle(this));

            //setup collider
            collider = new Collider(this, new Vector3(32, 32, 32));

            // fParam4 holds the turret's facing in degrees.
            m_InitRotation = Utils.DegreesToRadians(entityDesc.fParam4);

            transform.Rotation = Quaternion.CreateFromAxisAngle(Vector3.Up, m_InitRotation);

            // The four right angles get exact unit vectors. Any other angle is rotated, which can
            // leave small float errors in the components.
            if (entityDesc.fParam4 == 0)
            {
                m_PlayDir = new Vector3(0, 0, 1);
            }
            else if (entityDesc.fParam4 == 270)
            {
                m_PlayDir = new Vector3(-1, 0, 0);
            }
            else if (entityDesc.fParam4 == 180)
            {
                m_PlayDir = new Vector3(0, 0, -1);
            }
            else if (entityDesc.fParam4 == 90)
            {
                m_PlayDir = new Vector3(1, 0, 0);
            }
            else
            {
                m_PlayDir = Vector3.Transform(new Vector3(0, 0, 1), Matrix.CreateRotationY(Utils.DegreesToRadians(entityDesc.fParam4)));
            }

            EntityDesc trgtDesc = new EntityDesc();
            trgtDesc.type = EntityType.Trigger_RockThrowerUse;
            // The trigger goes one tile against the play direction; facing (0,0,1), it sits at z -
            // 1.
            trgtDesc.x = entityDesc.x + Utils.RoundFloat(-m_PlayDir.X);
            trgtDesc.y = entityDesc.y;
            trgtDesc.z = entityDesc.z + Utils.RoundFloat(-m_PlayDir.Z);
            trgtDesc.fParam1 = 24;
            trgtDesc.iParam2 = 1;
            trgtDesc.iParam3 = 0;
            trgtDesc.iParam4 = 0;
            Entity trg = CaveInGame.GameData.CreateEntity(trgtDesc);
            // The trigger's behavior gets a reference to this turret.
            trg.SetBehavior(new Behavior_TriggerRockThrowerUse(trg, this));

            // The turret claims its own tile unless it already holds it.
            if (!CaveInGame.GameData.CaveData.AmIOccupying(Desc.x, Desc.z, this))
            {
                CaveInGame.GameData.CaveData.SetOccupied(this, true);
            }
        }

        /// <summary>
        /// The tile is freed on the game thread as the turret leaves the world.
        /// </summary>
        public override void OnRemoveFromWorld()
        {
            // The tile is released only if this turret is still its occupant.
            if (CaveInGame.GameData.CaveData.AmIOccupying(Desc.x, Desc.z, this))
            {
                CaveInGame.GameData.CaveData.SetOccupied(this, false);
            }
            base.OnRemoveFromWorld();
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            //decrease the cool down timer
            m_fCoolDown -= (float)elapsedTime.TotalSeconds;

            //super update last!
            base.Update(time, elapsedTime);
        }

        public override void Render(EntityRenderer renderer)
        {
            // The barrel bone adds a quarter turn plus the player's offset on top of the base
            // matrix.
            bones[0] = Matrix.Identity * transform.Matrix;
            bones[1] = bones[0];
            bones[2] = Matrix.CreateRotationY(MathHelper.PiOver2 + m_Rotation) * bones[1];

            renderer.AddRenderTask(RenderTypes.RockThrower,
                    Desc, bones);

            //call the base class to render the collider if editing is on
            base.Render(renderer);
        }
    }
}
