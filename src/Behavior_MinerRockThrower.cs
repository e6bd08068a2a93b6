/*
 * Controls a miner while it operates a rock thrower. Each frame it reads the active player's
 * gamepad, turns the turret, fires or leaves, then places the miner behind the turret and picks a
 * turning animation. Start and End set and clear the thrower's InUse flag. Leaving, by pressing B
 * or by colliding with a Rock or Collapse, gives the miner a user-input behavior and the thrower
 * an idle behavior. The left stick's X axis wins over everything else, and buttons are read only
 * when neither the stick nor the d-pad is held.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CaveIn
{
    public class Behavior_MinerRockThrower : Behavior
    {
        private RockThrower m_RockThrower;

        public Behavior_MinerRockThrower(Entity e, RockThrower rt) : base(e)
        {
            m_RockThrower = rt;
            // The entity is expected to be a Miner; any other type makes the cast null and the
            // next line throws.
            Miner miner = e as Miner;
            miner.SetAnimation("RockThrower_Idle", true);
            miner.AnimationPlayer.AnimationSpeed = 1.0;
        }

        ~Behavior_MinerRockThrower()
        {
            
        }

        public override void Start(Behavior lastBehavior)
        {
            // InUse stays true only while this behavior is active. End clears it on every exit
            // path.
            m_RockThrower.InUse = true;
        }

        public override void End(Behavior nextBehavior)
        {
            m_RockThrower.InUse = false;
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            Miner m = this.Entity as Miner;

            float yaw = 0;

            PlayerIndex playerIndex = CaveIn.Screen.GetActivePlayerIndex();

            // feed input to rock thrower
            float xAxis = XInputHelper.GamePads[playerIndex].ThumbStickLeftX;
            // Inversion is applied before the dead-zone test, so the sign of yaw, and so the
            // animation chosen, follows the inverted value.
            if (CaveInGame.Settings.RockthrowerXAxisInverted)
                xAxis *= -1;
            // The dead zone is 0.25, so a smaller deflection falls through to the Y-axis check and
            // the d-pad.
            if (Math.Abs(xAxis) > 0.25f)
            {
                // The turn rate is elapsed seconds times pi/2 times deflection, so full stick
                // turns a quarter turn per second. For example, 0.016 s at xAxis 1 gives about
                // 0.025 rad.
                m_RockThrower.RotateTurret((float)(elapsedTime.TotalSeconds * Math.PI * 0.5 * xAxis));

                if (xAxis > 0)
                {
                    yaw = xAxis;
                }
                else
                {
                    yaw = xAxis;
                }
            }
            else if (Math.Abs(XInputHelper.GamePads[playerIndex].ThumbStickLeftY) > 0.25f)
            {
                // x axis and y axis are mutually exclusive
            }
            else
            {
                if (XInputHelper.GamePads[playerIndex].RightHeld)
                {
                    // The d-pad turns at the same full rate as a fully deflected stick, with yaw
                    // fixed at 1 or -1.
                    m_RockThrower.RotateTurret((float)(elapsedTime.TotalSeconds * Math.PI * 0.5));
                    yaw = 1;
                }
                else if (XInputHelper.GamePads[playerIndex].LeftHeld)
                {
                    m_RockThrower.RotateTurret((float)(elapsedTime.TotalSeconds * -Math.PI * 0.5));
                    yaw = -1;
                }
                else if (XInputHelper.GamePads[playerIndex].DownHeld || XInputHelper.GamePads[playerIndex].UpHeld)
                {
                    // we are not able to control pitch
                }
                else
                {
                    if (XInputHelper.GamePads[playerIndex].APressed)
                    {
                        m_RockThrower.ShootRock();
                    }
                    else if (XInputHelper.GamePads[playerIndex].BPressed)
                    {
                        // exit the rock thrower
                        this.Entity.SetBehavior(new Behavior_MinerUserInput(this.Entity));
                        // The miner and the thrower switch behaviors together, so neither stays in
                        // rock-thrower mode alone.
                        m_RockThrower.SetBehavior(new Behavior_RockThrowerIdle(m_RockThrower));
                    }
                }   
            }

            Vector3 faceDir = m_RockThrower.GetTurretDirection();

            Vector3 vMinerPos = m_RockThrower.GetTurretDirection();
            m.FaceDir = faceDir;
            // Places the miner 50 units opposite the turret direction, measured from the thrower's
            // position.
            vMinerPos *= -50;
            vMinerPos += m_RockThrower.Transform.Position;

            // The miner is rotated about the up axis by the turret angle, so it turns with the
            // turret.
            Quaternion q = Quaternion.CreateFromAxisAngle(Vector3.Up, m_RockThrower.TurretRotation);

            if (yaw == 0)
            {
                m.SetAnimation("RockThrower_Idle", true);
                m.AnimationPlayer.AnimationSpeed = 1.0;
            }
            else if (yaw > 0)
            {
                m.SetAnimation("RockThrower_Right", true);
                // Animation speed scales with deflection: a stick yaw of 0.5 gives speed 2, and
                // the d-pad gives 4.
                m.AnimationPlayer.AnimationSpeed = yaw * 4.0;
            }
            else
            {
                m.SetAnimation("RockThrower_Left", true);
                // Yaw is negative here, so multiplying by -4 keeps the speed positive.
                m.AnimationPlayer.AnimationSpeed = yaw * -4.0;
            }


            this.Entity.Transform.Rotation = q;
            this.Entity.Transform.Position = vMinerPos;

            base.Update(time, elapsedTime);
        }

        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
        {
            // Being hit by a Rock or a Collapse throws the miner off the thrower, the same way the
            // B button does.
            if ((collider.Entity as Rock != null) || (collider.Entity as Collapse != null))
            {
                this.Entity.SetBehavior(new Behavior_MinerUserInput(this.Entity));
                m_RockThrower.SetBehavior(new Behavior_RockThrowerIdle(m_RockThrower));
            }
        }
    } 
} 
