/*
 * Base trigger behaviour with two modes, chosen by iParam2. With 0, it counts down fParam1 seconds
 * and fires once. Otherwise it carries a box collider of half-extent fParam1 (36 when fParam1 is
 * -1) and fires whenever a miner whose iParam4 is below 2 collides with it. Each firing bumps
 * TriggerCount and calls the virtual OnTrigger. In play states the countdown starts unpaused; in
 * any other state it waits for the PlayStarted event.
 */
using System;
using Microsoft.Xna.Framework;
using SkinnedModel;

namespace CaveIn
{
	public class Behavior_TriggerBased : Behavior
	{
		private float fTimeLeft;
		public float TimeLeft
		{
			get
			{
                return fTimeLeft;            
			}
		}
		private float fTimer;
		private Collider collider;
		private int nTriggerCount;
		public int TriggerCount
		{
			get
			{
				return nTriggerCount;
			}
		}
		public void ResetTriggerCount()
		{
			nTriggerCount = 0;
		}
        public bool TimerActive;

		private bool bPaused = true;
		public Behavior_TriggerBased(Entity e)
			: base(e)
		{
            float radius;
			if (e.Desc.iParam2 == 0)
			{
				fTimeLeft = fTimer = e.Desc.fParam1;
                TimerActive = true;
			}
			else
			{
                radius = 36.0f;
                if (e.Desc.fParam1 != -1)
                {
                    radius = e.Desc.fParam1;
                }
                collider = new Collider(e, new Vector3(radius, radius, radius));
			}
			if (CaveInGame.GameData.GameState is GameState_Level ||
				CaveInGame.GameData.GameState is GameState_Survival ||
				CaveInGame.GameData.GameState is GameState_Battle)
			{
				bPaused = false;
			}
			CaveInGame.GameData.RegisterEvent("PlayStarted", OnPlayStarted);
		}
		~Behavior_TriggerBased()
		{
			CaveInGame.GameData.UnregisterEvent("PlayStarted", OnPlayStarted);
		}
		public override void Start(Behavior lastBehavior)
		{
			// In timer mode collider is null, so this leaves the entity without a collider.
			Entity.Collider = collider;
		}
		public override void End(Behavior nextBehavior)
		{
			Entity.Collider = null;
			// The registry holds this behaviour until the handler goes, so the finalizer never
			// runs while it is registered; End removes it, and the finalizer has nothing left to do.
			CaveInGame.GameData.UnregisterEvent("PlayStarted", OnPlayStarted);
			GC.SuppressFinalize(this);
		}
		public void ResetTimer()
		{
			if (Entity.Desc.iParam2 == 0)
			{
				fTimeLeft = fTimer = Entity.Desc.fParam1;
			}
		}
		/// <summary>
		/// Re-arms the countdown in either mode, but it only runs while TimerActive is set. A t of
		/// 0 fires on the next unpaused Update; a negative t never fires.
		/// </summary>
		public void SetTimer(float t)
		{
			fTimeLeft = fTimer = t;
		}

		public override void Update(TimeSpan time, TimeSpan elapsedTime)
		{
			if (bPaused)
			{
				return;
			}

            // A fTimeLeft of -1 marks a countdown that has fired, and the >= 0 test stops it
            // firing again until ResetTimer or SetTimer. Example: with fParam1 = 2, it fires on
            // the first unpaused Update that brings the total elapsed time to 2 s.
            if (TimerActive && fTimeLeft >= 0.0f)
            {
                fTimeLeft = Math.Max(fTimeLeft - (float)elapsedTime.TotalSeconds, 0.0f);
                if (fTimeLeft == 0.0f)
                {
                    fTimeLeft = -1.0f;
                    nTriggerCount++;
                    OnTrigger();
                }
            }
		}
		public bool Pause
		{
			get
			{
				return bPaused;
			}
			set
			{
				bPaused = value;
			}
		}
		public virtual void OnTrigger()
		{
		}
		public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
		{
			// This fires on every call, so an overlap that lasts through several collision passes
			// fires several times.
			if ((collider.Entity is Miner) && collider.Entity.Desc.iParam4 < 2)
			{
				nTriggerCount++;
				OnTrigger();
			}
		}
		public virtual void UserTrigger(Entity e)
		{
		}
		void OnPlayStarted(Event e)
		{
			Pause = false;
		}
	}
}
