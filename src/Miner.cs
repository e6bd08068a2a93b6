/*
 * Miner is an animated skinned entity that tracks its air and danger state, and as player slot 0
 * or 1 it also gets a helmet light and a camera. The constructor resolves the player slot in
 * iParam4, creates those companions, loads the model's SkinningData and picks a starting behavior
 * from iParam2. Each Update drains or restores air, can switch to the death behavior, then
 * advances the animation and caches the skin bones. Render passes those bones to the renderer, and
 * HandleCollision refreshes the light and camera with zero elapsed time.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using SkinnedModel;

namespace CaveIn
{
	/// <summary>
    /// This Model is the player's digger
    /// </summary>
	public class Miner : Entity
	{
		// Animation Players!
        AnimationPlayer animationPlayer;
        SkinningData skinningData;

		const float k_fMinerSpeedDefault = 2.5f;

		public AnimationPlayer AnimationPlayer
		{
			get { return animationPlayer; }
		}

		private float m_fMinerSpeed = k_fMinerSpeedDefault;
		public float MinerSpeed
		{
			get { return m_fMinerSpeed; }
			set { m_fMinerSpeed = value; }
		}

		public const float k_fAirAmount = 10f;
		/// <summary>
		/// Air is counted in seconds of breathing. It drains at one unit per second of bad air, so
		/// a full tank lasts 10 s.
		/// </summary>
		private float m_fAir = k_fAirAmount;
		public float Air
		{
			get { return m_fAir; }
			set { m_fAir = value; }
		}

		// used when recovering air
		public const float k_fAirRecoverRate = 5f;
		const float k_fCoughTime = 1f;

		// miner camera
		private CameraMan m_Camera;
		public CameraMan Camera
		{
			get { return m_Camera; }
		}

		// miner head light
		private Light m_Light;
		public Light Light
		{
			get { return m_Light;}
		}

		private Cue m_WalkSound;
		
		/// <summary>
		/// This counts down only on bad-air frames and restarts at k_fCoughTime each time a cough
		/// event fires.
		/// </summary>
		private float m_fCough = k_fCoughTime;

		/// <summary>
		/// Update clears this flag on each frame that drains air, so air keeps draining only while
		/// something sets BadAir again before every Update.
		/// </summary>
		private bool bBadAir = false;
		public bool BadAir
		{
			get { return bBadAir;}
			set { bBadAir = value;}
		}

		/// <summary>
		/// This holds seconds of remaining danger. Update counts it down, and Render shows the
		/// exclamation indicator while it is above zero.
		/// </summary>
		private float fInDanger = 0.0f;
		public float InDanger
		{
			get { return fInDanger;}
			set { fInDanger = value;}
		}
		
		private Matrix[] m_Bones;
		public Matrix[] Bones
		{
			get {return m_Bones;}
		}
	
		/// <summary>
		/// Constructor 
		/// </summary>
		/// <param name="entityDesc">entityDesc</param>
		public Miner(EntityDesc entityDesc)
			: base(entityDesc)
		{
			desc = entityDesc;

			this.collider = new Collider(this, new Vector3(0f, 24f, 0f), 24f);

			transform.Scale = new Vector3(0.333f, 0.333f, 0.333f);
							
			// -1 resolves to the globally selected player. -2 resolves to the other of slots 0 and
			// 1, so a selected player 0 gives 1 and any other value gives 0.
			if(desc.iParam4 == -1) // default
			{
				desc.iParam4 = CaveInGame.GameData.PlayerSelected;
			}
			
			if(desc.iParam4 == -2) // toggle
			{
				desc.iParam4 = (CaveInGame.GameData.PlayerSelected == 0 ? 1 : 0);
			}

			// testing OwnerID!
			if(desc.iParam1 != 0)
			{
				// Any non-zero iParam1 gives owner 1, and zero gives owner 0.
				this.OwnerID = 1;
			}
			else
			{
				this.OwnerID = 0;
			}
			
			// Only slots below 2 get a helmet light and a camera. Other slots render as a plain
			// miner with no shadow.
			if(desc.iParam4 < 2)
			{
				EntityDesc lightDesc = new EntityDesc();
				lightDesc.x = entityDesc.x;
				lightDesc.y = entityDesc.y;
				lightDesc.z = entityDesc.z;
				lightDesc.type = EntityType.Light;
				lightDesc.iParam1 = 255;
				lightDesc.iParam2 = 255;
				lightDesc.iParam3 = 255;
				lightDesc.iParam4 = 0;

				// <Params type="int" param1="255" param2="255" param3="255" param4="0"/>
				m_Light = CaveInGame.GameData.CreateEntity(lightDesc) as Light;
				if(null != m_Light)
				{
					m_Light.SetBehavior(new Behavior_LightHelmet(m_Light, this));
				}
				
				EntityDesc cameraDesc = new EntityDesc();
				cameraDesc.x = entityDesc.x;
				cameraDesc.y = entityDesc.y;
				cameraDesc.z = entityDesc.z;
				cameraDesc.type = EntityType.CameraMan;
				cameraDesc.iParam1 = 0;
				cameraDesc.iParam2 = 0;
				cameraDesc.iParam3 = 0;
				cameraDesc.iParam4 = 0;

				m_Camera = CaveInGame.GameData.CreateEntity(cameraDesc) as CameraMan;
				if(null != m_Camera)
				{
					// If the new camera already follows another entity, it is replaced by a
					// multiplayer camera that tracks both that entity and this miner. Otherwise it
					// simply follows this miner.
					if(null != m_Camera.Behavior && m_Camera.Behavior is Behavior_CameraFollow)
					{
						Behavior_CameraFollow cameraFollow = m_Camera.Behavior as Behavior_CameraFollow;
						m_Camera.SetBehavior(new Behavior_CameraMultiplayer(m_Camera, this, cameraFollow.GetAttachedEntity()));
					}
					else
					{
						m_Camera.SetBehavior(new Behavior_CameraFollow(m_Camera, this));//PlayerOne
					}
				}
			}
			
			// load the skinning data
			Model model;
            model = CaveInGame.ContentManager.Load<Model>(CaveInGame.Settings.MediaPath + "Models/Miner");


            // Look up our custom skinning information.
            skinningData = model.Tag as SkinningData;

            // Without SkinningData the constructor throws, so no Miner is built from a model that
            // has none.
            if (skinningData == null)
                throw new InvalidOperationException
                    ("This model does not contain a SkinningData tag.");

            // Create an animation player, and start decoding an animation clip.
            animationPlayer = new AnimationPlayer(skinningData);

			animationPlayer.AnimationSpeed = 2f; // 2x speed for all animations by default
			SetAnimation("Idle", true);
			
			// Slots 0 and 1 both wait for the start signal and 10 calls for help. Any other value
			// leaves the behavior the base constructor set.
			switch (desc.iParam2)
			{
				case 0:
				{
					SetBehavior(new Behavior_MinerWaitForStart(this));
					break;
				}
				case 1: // Player2
				{
					SetBehavior(new Behavior_MinerWaitForStart(this));
					break;
				}
				case 10: // Trigger
				{
					SetBehavior(new Behavior_MinerCallForHelp(this));
					break;
				}
				default:
				{
					break;
				}
			}
		}
		
		/// <summary>
		/// Update
		/// </summary>
        /// <param name="time">time</param>
        /// <param name="elapsedTime">elapsedTime</param>
        public override void Update(TimeSpan time, TimeSpan elapsedTime)
		{
			float fElapsed = (float)elapsedTime.TotalSeconds;

			if(InDanger > 0f)
			{
				InDanger -= fElapsed;
			}
			
			if(bBadAir)
			{
				// Air is clamped at 0. Reaching it sets the death behavior and returns before
				// base.Update and the animation step for this frame.
				Air = Math.Max(Air - fElapsed, 0f);
				if(Air <= 0f)
				{
					// The flag is cleared here too, so the death behavior is set once, not every frame.
					bBadAir = false;
					SetBehavior(new Behavior_MinerDeath(this));
					return;
				}

				bBadAir = false;

				m_fCough -= fElapsed;
				if(m_fCough <= 0f)
				{
					CaveInGame.GameData.Event(new BasicEvent("MinerCough", Transform.Position, ""));
					m_fCough = k_fCoughTime;
				}
			}
			else if(Air < k_fAirAmount)
			{
				// Air recovers at k_fAirRecoverRate per second. From 4 it needs (10 - 4) / 5 = 1.2
				// s to refill, and it is capped at k_fAirAmount.
				Air = Math.Min(Air + fElapsed*k_fAirRecoverRate, k_fAirAmount);
			}
			
			// very important!
			base.Update(time, elapsedTime);
			
			// Update the animation.
			if (animationPlayer != null)
			{
	            // These steps run after base.Update, so the world transforms use transform.Matrix
	            // as that call left it. m_Bones then holds this frame's skin transforms for
	            // Render.
	            animationPlayer.UpdateBoneTransforms(elapsedTime, true);
				animationPlayer.UpdateWorldTransforms(transform.Matrix);
	            animationPlayer.UpdateSkinTransforms();
	            m_Bones = animationPlayer.GetSkinTransforms();
			}
		}

		/// <summary>
		/// Render
		/// </summary>
		/// <param name="renderer">renderer</param>
		public override void Render(EntityRenderer renderer)
		{
		
			if(animationPlayer != null)
			{
				switch(this.Desc.iParam4)
				{
					case 0:
					{
						renderer.AddRenderTask(RenderTypes.Player1, Desc, m_Bones);				
						
						// The shadow is placed on the ground plane at Y = 0 under the miner, and
						// only slots 0 and 1 get one.
						Matrix shadowMatrix = Matrix.CreateTranslation( Transform.Position.X, 0, Transform.Position.Z );
						renderer.AddRenderTask(RenderTypes.Shadow, Desc, shadowMatrix);
						break;
					}
					case 1:
					{
						renderer.AddRenderTask(RenderTypes.Player2, Desc, m_Bones);	
						
						Matrix shadowMatrix = Matrix.CreateTranslation( Transform.Position.X, 0, Transform.Position.Z );
						renderer.AddRenderTask(RenderTypes.Shadow, Desc, shadowMatrix);
						break;
					}
					default:
					{
						renderer.AddRenderTask(RenderTypes.Miner, Desc, m_Bones);
						break;
					}
				}
			}
			else
			{
				switch(this.Desc.iParam4)
				{
					case 0:
					{
						renderer.AddRenderTask(RenderTypes.Player1, Desc, transform.Matrix);
						break;
					}
					case 1:
					{
						renderer.AddRenderTask(RenderTypes.Player2, Desc, transform.Matrix);
						break;
					}
					default:
					{
						renderer.AddRenderTask(RenderTypes.Miner, Desc, transform.Matrix);
						break;
					}
				}
			}
			
			// extra test where not to render player
            if((null != m_Camera && Transform.Position != m_Camera.GameCamera.LookAt))
            {
				// Both branches call base.Render, so it runs whether or not the miner sits at the
				// camera's look-at point.
				base.Render(renderer);
            }
            else
			{
				// always draw in menu or co-op
                base.Render(renderer);
            }
			
			// Danger / Air warning
			if(fInDanger > 0.0f || Air < k_fAirAmount)
			{
				Vector3 position = Transform.Matrix.Translation;
				position.Y = 100.0f;
				
				// The worst condition picks the indicator. Air 2.5 shows Sick3, 5 shows Sick2 and
				// 9 shows Sick1, and Exclamation appears only at full air with danger time left.
				if(Air < 3f)
			    {
			        renderer.Indicators.Render(IndicatorType.Sick3, position);
			    }
			    else if(Air < 6f)
			    {
			        renderer.Indicators.Render(IndicatorType.Sick2, position);
			    }
			    else if(Air < k_fAirAmount)
			    {
			        renderer.Indicators.Render(IndicatorType.Sick1, position);
			    }
			    else if(fInDanger > 0)
			    {
			        renderer.Indicators.Render(IndicatorType.Exclamation, position);
			    }
			}
		}
		
		/// <summary>
		/// HandleCollision
		/// </summary>
		/// <param name="collider">collider</param>
		/// <param name="pt1">pt1</param>
		/// <param name="pt2">pt2</param>
		public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
		{
			base.HandleCollision(collider, pt1, pt2);

			if(null != m_Light)
			{
				// Zero-length updates let the light and camera re-read the miner's state after
				// base collision handling without advancing their own timers.
				m_Light.Update(new TimeSpan(0), new TimeSpan(0));
			}
			
			if(null != m_Camera)
			{
				m_Camera.Update(new TimeSpan(0), new TimeSpan(0));
			}
		}		
		
		/// <summary>
		/// Sets the animation clip.
		/// </summary>
		/// <param name="anim">the animation clip we want setting</param>
		/// <param name="loop">Loop animation indefinitely</param>
		public void SetAnimation(string anim, bool loop)
		{
		    // Look up animations
            AnimationClip clip = skinningData.AnimationClips[anim];

			// The clip restarts only when it changes, so calling this every frame with the same
			// name doesn't rewind the animation.
			if(animationPlayer.CurrentClip != clip)
			{
				animationPlayer.StartClip(clip, loop);
			}
			// The speed is reset to 2 on every call, overriding any speed set earlier on the
			// player.
			animationPlayer.AnimationSpeed = 2.0f; // 2x speed for all animations by default
		}
		
		private void PlayWalkSound(Event e)
		{
			if(CaveInGame.OptionsData.SoundEnabled)
			{
				// The cue is kept only when sound is enabled, which is what StopWalkSound later
				// stops.
				m_WalkSound = Sound.Play("Miner_Walk");
			}
		}

		private void StopWalkSound(Event e)
		{
			if(null != m_WalkSound)
			{	
		    	Sound.Stop(m_WalkSound);
		    	// Clearing the cue makes a second stop do nothing.
		    	m_WalkSound = null;
			}
		}
	}
}
