using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;

namespace CaveIn
{
    /// <summary>
    /// Runs when miner is controlled via user input
    /// </summary>
    public class Behavior_MinerUserInput : Behavior
    {

        /*-----------------------------------------------------------------------------
         * Constants.
         *---------------------------------------------------------------------------*/

        /*-----------------------------------------------------------------------------
         * Defines.
         *---------------------------------------------------------------------------*/
        public float fAnimSpeedAdjBasedOnActualMinerSpeed
        {
            get 
            {
                Miner m = Entity as Miner;
                return m.MinerSpeed / 2.5f; // Miner has default speed prop of Max(2.5f). Adjust others accordingly
            }
        }
        public float fAnimSpeed_Idle
        {
            get { return 2.0f * fAnimSpeedAdjBasedOnActualMinerSpeed; }
        }
        public float fAnimSpeed_Walk
        {
            get { return 2.75f * fAnimSpeedAdjBasedOnActualMinerSpeed; }
        }
        public float fAnimSpeed_Push
        {
            get { return 1.0f * fAnimSpeedAdjBasedOnActualMinerSpeed; }
        }


        /*-----------------------------------------------------------------------------
         * Enums.
         *---------------------------------------------------------------------------*/
        private enum EAnimState
        {
            None,
            Idle,
            Walk,
            Push,
        }
        /*-----------------------------------------------------------------------------
         * Member Variables.
         *---------------------------------------------------------------------------*/

        EAnimState eAnimState;
        float fAnimSpeed;

        bool bRockPushing;
        Vector3 vPushDir = Vector3.Zero;
        float fPushTime;

        PlayerIndex playerIndex = Screen.GetActivePlayerIndex();

        StatFloat stat = new StatFloat();

        // The last position of the miner. Used for Fling() on exit pit
        Microsoft.Xna.Framework.Vector3 lastPosition = Microsoft.Xna.Framework.Vector3.Zero;

        /*-----------------------------------------------------------------------------
         * Gets/Sets
         *---------------------------------------------------------------------------*/

        public Vector3 PushDir
        {
            get { return vPushDir; }
        }

        /*-----------------------------------------------------------------------------
         * Ctor/Dtor.
         *---------------------------------------------------------------------------*/

        public Behavior_MinerUserInput(Entity e)
            : base(e) 
        {
            e.MoveDir = Vector3.Zero;
        }
		
        ~Behavior_MinerUserInput() 
        {
        }


        /*-----------------------------------------------------------------------------
         * Override Methods.
         *---------------------------------------------------------------------------*/

        public override void Start(Behavior lastBehavior)
        {
            eAnimState = EAnimState.None;
            fAnimSpeed = 0.0f;

            Miner miner = Entity as Miner;
            miner.DestFaceDir = miner.FaceDir;

            if (Entity.Desc.iParam1 != 0)
            {
                //it's player2
                playerIndex = Screen.GetActivePlayer2Index();

            }

            CaveInGame.GameData.RegisterEvent("PlayEnded", new EventHandler(OnPlayEnded));
            base.Start(lastBehavior);
        }

        public override void End(Behavior nextBehavior)
        {
            Miner miner = Entity as Miner;
            miner.AnimationPlayer.AnimationSpeed = fAnimSpeed_Idle;

            CaveInGame.GameData.UnregisterEvent("PlayEnded", new EventHandler(OnPlayEnded));
        }

        private void OnPlayStarted(Event e)
        {
            return;
        }
        public void OnPlayEnded(Event e)
        {
#if DEBUG
            System.Diagnostics.Debug.WriteLine("OnPlayEnded # Behavior_MinerUserInput");
#endif
            Entity.SetBehavior(new Behavior_MinerWaitForEnd(Entity));
        }

        internal void GetPushDir(Vector3 vDir, out Vector3 vPushDir)
        {
            // Only want to push in 1 direction at a time
            if (Math.Abs(vDir.X) > 0.9f || Math.Abs(vDir.Z) > 0.9f)
                vPushDir = Utils.LargestComponentXZ(vDir);
            else
                vPushDir = Vector3.Zero;
        }

        /*-----------------------------------------------------------------------------
         *	SetAnimation
         *---------------------------------------------------------------------------*/
        private void SetAnimation(EAnimState state, float fSpeed)
        {
            Miner miner = Entity as Miner;
            if (eAnimState == state)
            {
                if (fAnimSpeed != fSpeed){
                    miner.AnimationPlayer.AnimationSpeed = fSpeed;
                }
                return;
            }

            switch(state)
            {
                case EAnimState.Idle:
                    // animation is being setup to play at specified speed.
                    miner.SetAnimation("Idle", true);
                    break;

                case EAnimState.Walk:
                    miner.SetAnimation("Walk", true);
                    break;
                case EAnimState.Push: 
                    miner.SetAnimation("Push", true);
                    break;
            }
            miner.AnimationPlayer.AnimationSpeed = fSpeed;
            eAnimState = state;
        }

        /*-----------------------------------------------------------------------------
         *	1 Loop Per Frame
         *---------------------------------------------------------------------------*/
        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
	        Miner miner = Entity as Miner;
            float fElapsedSec = (float)elapsedTime.TotalSeconds;

            float fDirScale = 1;	// used for scale of the Dir, based on how much input the use gave

            // test for falling in pit
            if (Entity.CheckPitFall())
            {
                Entity.SetBehavior(new Behavior_MinerFalling(Entity));
                return;
            }

            //
            // Ok - this is super huack to bind up joysticks and d-pad separately.  Cool I think.
            //
            Vector3 vPos = Entity.Transform.Position;

            if (Math.Abs(XInputHelper.GamePads[playerIndex].ThumbStickLeftX) > 0.25f || 
                Math.Abs(XInputHelper.GamePads[playerIndex].ThumbStickLeftY) > 0.25f)
            {
                Entity.MoveDir = new Vector3(XInputHelper.GamePads[playerIndex].ThumbStickLeftX, 0, -XInputHelper.GamePads[playerIndex].ThumbStickLeftY);
                fDirScale = Entity.MoveDir.Length(); //how much stick is pushed, a number 0 to 1

                Entity.DestFaceDir = Vector3.Normalize(Entity.MoveDir);
            }
            else if (XInputHelper.GamePads[playerIndex].RightHeld)
            {
                Entity.MoveDir = new Vector3(1, 0, 0);
                Entity.DestFaceDir = Entity.MoveDir;
            }
            else if (XInputHelper.GamePads[playerIndex].LeftHeld)
            {
                Entity.MoveDir = new Vector3(-1, 0, 0);
                Entity.DestFaceDir = Entity.MoveDir;
            }
            else if (XInputHelper.GamePads[playerIndex].DownHeld)
            {
                Entity.MoveDir = new Vector3(0, 0, 1);
                Entity.DestFaceDir = Entity.MoveDir;
            }
            else if (XInputHelper.GamePads[playerIndex].UpHeld)
            {
                Entity.MoveDir = new Vector3(0, 0, -1);
                Entity.DestFaceDir = Entity.MoveDir;
            }
            else
                Entity.MoveDir = Vector3.Zero;
 
            // Select Anim
            if (Entity.MoveDir == Vector3.Zero)
            {
                SetAnimation(EAnimState.Idle, fAnimSpeed_Idle*fDirScale);
            }
            else
            {
                if (fPushTime > 0.25f)
                    SetAnimation(EAnimState.Push, fAnimSpeed_Push*fDirScale);
                else
                    SetAnimation(EAnimState.Walk, fAnimSpeed_Walk*fDirScale);
            }

            // have we pushed the aim button?
            if (XInputHelper.GamePads[playerIndex].APressed)
            {
                Entity.SetBehavior(new Behavior_MinerKick(Entity, Entity.FaceDir));
                return;
            }
            else if (CaveInGame.GameData.IsNotStoryMode() && XInputHelper.GamePads[playerIndex].BPressed &&
                     CaveInGame.GameData.NumDynamite > 0 )
            {
                CaveInGame.GameData.Event(new BasicEvent("PlaceDynamite",
                    Entity.Transform.Position, ""));

                CaveInGame.GameData.NumDynamite--;
            }


            // Calculate Push Direction
            if (bRockPushing)
            {
                // if MoveDir and PushDir are the same, increase pushtime by elapsedSec
                if (vPushDir.X == Entity.MoveDir.X && vPushDir.Y == Entity.MoveDir.Y && vPushDir.Z == Entity.MoveDir.Z)
                {
                    fPushTime += fElapsedSec;
                }
                else
                {
                    fPushTime = 0.0f;
                }
                GetPushDir(Entity.MoveDir, out vPushDir);
            }
            else
            {
                vPushDir = Vector3.Zero;
                fPushTime = 0.0f;
            } 
			

            // Interpolate Facing between old facing and destination facing

            if (Entity.DestFaceDir.X != 0.0f || Entity.DestFaceDir.Z != 0.0f)
            {
                float fFaceInterpol;
                fFaceInterpol = Math.Max(0.0f, Math.Min(1.0f, fElapsedSec * 16.0f));
                Entity.FaceDir = Entity.FaceDir * (1.0f - fFaceInterpol) + Entity.DestFaceDir * fFaceInterpol;
			}

            

            // Actual Movement Translation

            Entity.MoveDir *= CaveData.sizeTile * miner.MinerSpeed * fElapsedSec;    // using fSpeed and fDirScale makes it somewhat hard to judge the proper speed

            vPos += Entity.MoveDir;
			
            // Stop some vertical wiggle Jitter
            vPos.Y = 0;

            // Save off position so we can 'fling' after
            lastPosition = Entity.Transform.Position;

            Entity.Transform.Position = vPos;
            Entity.UpdateTransformToFacing();

            bRockPushing = false;
        }


        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
        {
            Miner miner = Entity as Miner;

            if (collider.Entity is Trigger) 
            {
                if (collider.Entity.Desc.type == EntityType.Trigger_Danger)
                {
                    if (miner.InDanger <= 0.0f)
                        CaveInGame.GameData.Event(new BasicEvent("MinerInDanger", Entity.Transform.Position, ""));
                    miner.InDanger = 0.5f;
                }
                else
                {
                    // Pitfall detection is in behavior Update() so no need to trigger use action
                    if (XInputHelper.GamePads[playerIndex].BPressed)
                    {
                        Trigger t = (Trigger)collider.Entity;
                        t.UserTrigger(Entity);
                    }
                }
            }
            else if (collider.Entity is Dynamite || collider.Entity is PassableEntity)
            {
                if (collider.Entity.Desc.type == EntityType.GasCloud)
                {
                    // must be in bad air state
                    miner.BadAir = true;
                }
            }
            else
            {
                Vector3 vPos;
                vPos = Entity.Transform.Position;

                // don't go through objects, but other miners don't push us
                if (!(collider.Entity is Miner))
                {
                vPos += pt2 - pt1;
                }

                Entity.Transform.Position = vPos;

                if (collider.Entity is Rock)
                {
                    bRockPushing = true;
                }
            }

        }
    }
}
