/*
 * Holds particle groups and emitters, advances them each frame, and draws live particles from one
 * shared vertex buffer. Emitters spawn particles through AddParticle into the group picked by the
 * particle type cast to int. Update advances every particle and emitter and drops the dead ones.
 * Render writes one quad per particle, packing each group's quads contiguously, uploads the array,
 * and then draws each group's range with its own texture and blend mode. At most m_iMaxSprites
 * quads are drawn per frame across all groups together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

#pragma warning disable 1591

namespace CaveIn
{
	public class Particles
	{
		Game						m_GameInstance;

		/// <summary>
		/// Shared quad capacity for all groups together, not per group; the vertex array and buffer
		/// hold six vertices per quad, 6000 in all.
		/// </summary>
		int							m_iMaxSprites = 1000;
		int							m_nSprites;
		/// <summary>
		/// Quads written so far during the current Render, which is also the next free quad slot in
		/// m_VertexArray.
		/// </summary>
		int							m_nRenderedSprites;

		List<ParticleEmitter>		m_Emitters;
		/// <summary>
		/// Indexed by ParticleType cast to int, so the order of the Add calls below decides which
		/// texture, blend mode and alignment each type gets.
		/// </summary>
		List<ParticleGroup>			m_ParticleGroups;
		
		VertexPositionColorTexture[]       m_VertexArray;
		VertexBuffer                       m_VB;
		VertexDeclaration                  m_VertexDeclaration;
		Effect                             effect;
		EffectParameter                    paramL2S;
		EffectParameter                    paramTexDiffuse;
        EffectParameter                    paramAmbient;

		public Particles( Game game )
		{
			m_GameInstance = game;

			if( game != null )
			{
				IGraphicsDeviceService pGraphics = (IGraphicsDeviceService)game.Services.GetService( typeof( IGraphicsDeviceService ) );
				m_VertexArray = new VertexPositionColorTexture[m_iMaxSprites*6];
				// Texture coordinates are fixed once per quad slot; Render rewrites only positions
				// and colours. Vertices 0-2 and 3-5 are two triangles covering the unit square.
				for( int i = 0; i < m_iMaxSprites; i++ )
				{
					int index = i * 6;
					m_VertexArray[index    ].TextureCoordinate = new Vector2( 0, 0 );
					m_VertexArray[index + 1].TextureCoordinate = new Vector2( 0, 1 );
					m_VertexArray[index + 2].TextureCoordinate = new Vector2( 1, 0 );
					m_VertexArray[index + 3].TextureCoordinate = new Vector2( 1, 0 );
					m_VertexArray[index + 4].TextureCoordinate = new Vector2( 0, 1 );
					m_VertexArray[index + 5].TextureCoordinate = new Vector2( 1, 1 );
				}

				m_VB = new VertexBuffer( pGraphics.GraphicsDevice, VertexPositionColorTexture.VertexDeclaration, m_iMaxSprites * 6, BufferUsage.None );
				m_VertexDeclaration = new VertexDeclaration( VertexPositionColorTexture.VertexElements );
				
				m_Emitters = new List<ParticleEmitter>();
				m_ParticleGroups = new List<ParticleGroup>();

				// The bool selects additive blending in Render, and the alignment selects how quad
				// corners are placed. The Ring texture appears twice as separate groups, once flat
				// on the XZ plane and once facing the camera.
				m_ParticleGroups.Add( new ParticleGroup( @"Textures\Sprites\Smoke"		, m_iMaxSprites, false, ParticleAlignment.CameraFacingYawPitch ) );
				m_ParticleGroups.Add( new ParticleGroup( @"Textures\Sprites\Crumble"	, m_iMaxSprites, false, ParticleAlignment.CameraFacingYawPitch ) );
				m_ParticleGroups.Add( new ParticleGroup( @"Textures\Sprites\Help"		, m_iMaxSprites, false, ParticleAlignment.CameraFacingYawPitch ) );
				m_ParticleGroups.Add( new ParticleGroup( @"Textures\Sprites\Ahhh"		, m_iMaxSprites, false, ParticleAlignment.CameraFacingYawPitch ) );
				m_ParticleGroups.Add( new ParticleGroup( @"Textures\Sprites\Star"		, m_iMaxSprites, false, ParticleAlignment.CameraFacingYawPitch ) );
				m_ParticleGroups.Add( new ParticleGroup( @"Textures\Sprites\Beam"		, m_iMaxSprites, true,  ParticleAlignment.CameraFacingYawYAxis ) );
				m_ParticleGroups.Add( new ParticleGroup( @"Textures\Sprites\SWave"		, m_iMaxSprites, true,  ParticleAlignment.XZAxis ) );
				m_ParticleGroups.Add( new ParticleGroup( @"Textures\Sprites\Ring"		, m_iMaxSprites, true,  ParticleAlignment.XZAxis ) );
				m_ParticleGroups.Add( new ParticleGroup( @"Textures\Sprites\Ring2"		, m_iMaxSprites, true,  ParticleAlignment.XZAxis ) );
				m_ParticleGroups.Add( new ParticleGroup( @"Textures\Sprites\Ring"		, m_iMaxSprites, true,  ParticleAlignment.CameraFacingYawPitch ) );
				m_ParticleGroups.Add( new ParticleGroup( @"Textures\Sprites\1UP"		, m_iMaxSprites, true,  ParticleAlignment.XZAxis ) );
				m_ParticleGroups.Add( new ParticleGroup( @"Textures\Sprites\Nooo"		, m_iMaxSprites, false,  ParticleAlignment.CameraFacingYawPitch ) );
				m_ParticleGroups.Add( new ParticleGroup( @"Textures\Sprites\BlueGlow"	, m_iMaxSprites, true,  ParticleAlignment.CameraFacingYawPitch ) );
				m_ParticleGroups.Add( new ParticleGroup( @"Textures\Sprites\BlueShard"	, m_iMaxSprites, true,  ParticleAlignment.CameraFacingYawPitch ) );
                m_ParticleGroups.Add( new ParticleGroup( @"Textures\Sprites\Fuzz", m_iMaxSprites, true, ParticleAlignment.CameraFacingYawPitch ) );
				
				effect = CaveInGame.ContentManager.Load<Effect>( CaveInGame.Settings.MediaPath + @"shaders\particle" );
				paramL2S = effect.Parameters["matrixL2S"];
				effect.CurrentTechnique = effect.Techniques["Default"];

				paramTexDiffuse = effect.Parameters["textureDiffuse"];
				paramAmbient = effect.Parameters["colorAmbient"];
			}
		}

		/// <summary>
		/// Appends to the group for the type; the particle is drawn from the next Render on and
		/// stays until its IsDead is true during Update.
		/// </summary>
		public void AddParticle( ParticleType particleType, Particle p )
		{
			m_ParticleGroups[(int)particleType].m_Particles.Add( p );
			m_nSprites++;
		}

		public void AddEmitter( ParticleEmitter pe )
		{
			m_Emitters.Add( pe );
		}

		public void RemoveEmitter( ParticleEmitter pe )
		{
			m_Emitters.Remove( pe );
		}

		/// <summary>
		/// Each group's list is rebuilt with only the survivors instead of being changed while it
		/// is iterated. A particle is updated before its death check, so one that dies this frame
		/// is not kept.
		/// </summary>
		public void Update( float elapsedTime )
		{
			List<Particle> newlist;
			foreach( ParticleGroup pGroup in m_ParticleGroups )
			{
				newlist = new List<Particle>( pGroup.m_Particles.Count );
				foreach( Particle p in pGroup.m_Particles )
				{
					p.Update( elapsedTime );
					if( !p.IsDead )
					{
						newlist.Add( p );
					}
				}
				pGroup.m_Particles = newlist;
			}


			// Emitters are filtered the same way: an emitter that ages out is dropped here, while
			// RemoveEmitter takes one out before its life ends.
			List<ParticleEmitter> newEmitters = new List<ParticleEmitter>( m_Emitters.Count );
			foreach( ParticleEmitter pe in m_Emitters )
			{
				pe.Update( elapsedTime );
				if( !pe.IsDead )
				{
					newEmitters.Add( pe );
				}
			}
			m_Emitters = newEmitters;
		}


		public void Render()
		{
			IGraphicsDeviceService pGraphics = (IGraphicsDeviceService)m_GameInstance.Services.GetService( typeof( IGraphicsDeviceService ) );
			GraphicsDevice pDevice = pGraphics.GraphicsDevice;

			// Reset each frame, so vertex slots are reassigned from zero and groups are packed in
			// list order.
			m_nRenderedSprites = 0;
			Matrix cameraMatrix = CaveInGame.Camera.View;
			Matrix cameraMatrixInverse = Matrix.Invert( cameraMatrix );

			Vector3 lookAt = CaveInGame.Camera.LookAt;

			Color c;
			int index;
			foreach( ParticleGroup pGroup in m_ParticleGroups )
			{
				// Each group's quads start where the previous group's ended, and m_nFirstVertex
				// with m_nSprites records the range drawn for it. For example, if group 0 wrote 10
				// quads, group 1 starts at vertex 60.
				pGroup.m_nFirstVertex = m_nRenderedSprites * 6;
				pGroup.m_nSprites = 0;
				foreach( Particle p in pGroup.m_Particles )
				{
					// Once 1000 quads are written, the remaining particles of this and later
					// groups are skipped for this frame but stay alive in their lists.
					if( m_nRenderedSprites < m_iMaxSprites )
					{
						c = new Color( p.Color );
						
						index = m_nRenderedSprites * 6;
						// Camera-facing quads use the camera's world-space axes from the inverse
						// view. The target-locked case adds the camera's look-at point, treating
						// p.Position as an offset from it. The Y-axis case keeps the vertical
						// edges on world Y, so the quad turns only around Y. XZAxis lays the quad
						// flat, with corners half the scale away along world X and Z.
						switch( pGroup.m_Alignment )
						{
							case ParticleAlignment.CameraFacingYawPitch:
								m_VertexArray[index    ].Position = p.Position + ( cameraMatrixInverse.Left + cameraMatrixInverse.Up   ) * 0.5f * p.Scale;
								m_VertexArray[index + 1].Position = p.Position + ( cameraMatrixInverse.Left + cameraMatrixInverse.Down ) * 0.5f * p.Scale;
								m_VertexArray[index + 2].Position = p.Position + ( cameraMatrixInverse.Right + cameraMatrixInverse.Up   ) * 0.5f * p.Scale;
								m_VertexArray[index + 3].Position = p.Position + ( cameraMatrixInverse.Right + cameraMatrixInverse.Up   ) * 0.5f * p.Scale;
								m_VertexArray[index + 4].Position = p.Position + ( cameraMatrixInverse.Left + cameraMatrixInverse.Down ) * 0.5f * p.Scale;
								m_VertexArray[index + 5].Position = p.Position + ( cameraMatrixInverse.Right + cameraMatrixInverse.Down ) * 0.5f * p.Scale;
								break;

							case ParticleAlignment.CameraFacingYawPitchTargetLocked:
								m_VertexArray[index    ].Position = lookAt + p.Position + ( cameraMatrixInverse.Left + cameraMatrixInverse.Up   ) * 0.5f * p.Scale;
								m_VertexArray[index + 1].Position = lookAt + p.Position + ( cameraMatrixInverse.Left + cameraMatrixInverse.Down ) * 0.5f * p.Scale;
								m_VertexArray[index + 2].Position = lookAt + p.Position + ( cameraMatrixInverse.Right + cameraMatrixInverse.Up   ) * 0.5f * p.Scale;
								m_VertexArray[index + 3].Position = lookAt + p.Position + ( cameraMatrixInverse.Right + cameraMatrixInverse.Up   ) * 0.5f * p.Scale;
								m_VertexArray[index + 4].Position = lookAt + p.Position + ( cameraMatrixInverse.Left + cameraMatrixInverse.Down ) * 0.5f * p.Scale;
								m_VertexArray[index + 5].Position = lookAt + p.Position + ( cameraMatrixInverse.Right + cameraMatrixInverse.Down ) * 0.5f * p.Scale;
								break;
							
							case ParticleAlignment.CameraFacingYawYAxis:
								m_VertexArray[index    ].Position = p.Position + ( cameraMatrixInverse.Left + Vector3.UnitY  ) * 0.5f * p.Scale;
								m_VertexArray[index + 1].Position = p.Position + ( cameraMatrixInverse.Left + -Vector3.UnitY ) * 0.5f * p.Scale;
								m_VertexArray[index + 2].Position = p.Position + ( cameraMatrixInverse.Right + Vector3.UnitY	 ) * 0.5f * p.Scale;
								m_VertexArray[index + 3].Position = p.Position + ( cameraMatrixInverse.Right + Vector3.UnitY  ) * 0.5f * p.Scale;
								m_VertexArray[index + 4].Position = p.Position + ( cameraMatrixInverse.Left + -Vector3.UnitY ) * 0.5f * p.Scale;
								m_VertexArray[index + 5].Position = p.Position + ( cameraMatrixInverse.Right + -Vector3.UnitY ) * 0.5f * p.Scale;
								break;

							case ParticleAlignment.XZAxis:
								m_VertexArray[index    ].Position = p.Position + ( -Vector3.UnitX + -Vector3.UnitZ	) * 0.5f * p.Scale;
								m_VertexArray[index + 1].Position = p.Position + ( -Vector3.UnitX +  Vector3.UnitZ	) * 0.5f * p.Scale;
								m_VertexArray[index + 2].Position = p.Position + ( Vector3.UnitX  + -Vector3.UnitZ	) * 0.5f * p.Scale;
								m_VertexArray[index + 3].Position = p.Position + ( Vector3.UnitX  + -Vector3.UnitZ	) * 0.5f * p.Scale;
								m_VertexArray[index + 4].Position = p.Position + ( -Vector3.UnitX +  Vector3.UnitZ	) * 0.5f * p.Scale;
								m_VertexArray[index + 5].Position = p.Position + ( Vector3.UnitX  +  Vector3.UnitZ	) * 0.5f * p.Scale;
								break;
						}
						m_VertexArray[index    ].Color = c;
						m_VertexArray[index + 1].Color = c;
						m_VertexArray[index + 2].Color = c;
						m_VertexArray[index + 3].Color = c;
						m_VertexArray[index + 4].Color = c;
						m_VertexArray[index + 5].Color = c;

						m_nRenderedSprites++;
						pGroup.m_nSprites++;
					}

				}
			}

			// The whole array is uploaded, including slots not written this frame; only the ranges
			// recorded per group are drawn, so those slots are not read.
			m_VB.SetData<VertexPositionColorTexture>( m_VertexArray );  
        
			pDevice.VertexDeclaration = m_VertexDeclaration;
			// Binds the buffer as stream 0 so DrawPrimitives reads the vertex ranges recorded
			// above.
			pDevice.Vertices[0].SetSource( m_VB, 0, VertexPositionColorTexture.SizeInBytes );

			paramL2S.SetValue( CaveInGame.Camera.View * CaveInGame.Camera.Projection );
			if( Light.Lights.Count > 0 )
			{
				paramAmbient.SetValue( Light.Lights[0].AmbientColor.ToVector4() );
			}
            int iPass;

            // Passes form the outer loop and groups the inner one, so each pass draws every group
            // and changes only the texture and blend state between groups. CommitChanges pushes
            // the new texture while the pass is active.
            if ( m_ParticleGroups.Count > 0)
            {
                effect.Begin();
                    for (iPass = 0; iPass < effect.Techniques[0].Passes.Count; iPass++)
                    {
                        effect.Techniques[0].Passes[iPass].Begin();

                        foreach (ParticleGroup pGroup in m_ParticleGroups)
                        {
                            paramTexDiffuse.SetValue(pGroup.m_Texture);
                            effect.CommitChanges();

                            // Actually draw stuff
                            if (pGroup.m_nSprites > 0)
                            {
                                pDevice.RenderState.AlphaBlendEnable = true;
                                pDevice.RenderState.BlendFunction = BlendFunction.Add;
                                if (pGroup.m_bAdditive)
                                {
                                    pDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                                    pDevice.RenderState.DestinationBlend = Blend.One;
                                }
                                else
                                {
                                    pDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                                    pDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                                }

                                // Draws two triangles per quad from the group's first vertex; for
                                // example, 10 quads starting at vertex 60 give 20 triangles over
                                // vertices 60-119.
                                pDevice.DrawPrimitives(PrimitiveType.TriangleList, pGroup.m_nFirstVertex, pGroup.m_nSprites * 2);
                            }
                        }

                        effect.Techniques[0].Passes[iPass].End();
                    }
                effect.End();
			
				// Restores standard alpha blending in case the last group drawn was additive.
				pDevice.RenderState.SourceBlend = Blend.SourceAlpha;
				pDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
			}
		}
	}

	/// <summary>
	/// Spawns particles into a Particles system at a fixed interval for a limited lifetime, with
	/// each particle randomised between two template particles.
	/// </summary>
	public class ParticleEmitter
	{
		Particles				m_ParticleSys;
		float					m_fLife;
		float					m_fAge;
		float					m_fEmissionRate;
		float					m_fEmissionTime;
		ParticleType			m_ParticleType;

		/// <summary>
		/// Templates that bound each property of spawned particles; each value is drawn separately
		/// between the two.
		/// </summary>
		Particle				m_MinParticle;
		Particle				m_MaxParticle;

		public float Life
		{
			get
			{
				return m_fLife; 
			}
			set
			{
				m_fLife = value; 
			}
		}

		/// <summary>
		/// Fraction of life elapsed, rising from 0 to at most 1 because Update clamps age to life.
		/// </summary>
		public float CurrentAge 
		{
			get 
			{ 
				return m_fAge / m_fLife;
			} 
		}

		public bool IsDead 
		{ 
			get 
			{ 
				return ( m_fAge >= m_fLife ); 
			} 
		}

		/// <summary>
		/// Sets the target system; Update does nothing while it is null.
		/// </summary>
		public Particles ParticleSys 
		{ 
			set
			{ 
				m_ParticleSys = value; 
			} 
		}

		public Particle MinParticle
		{ 
			get
			{ 
				return m_MinParticle; 
			} 
		}

		public Particle MaxParticle
		{ 
			get
			{ 
				return m_MaxParticle; 
			} 
		}

		public ParticleEmitter( Particles system, ParticleType particleType, float life, float rate, Particle min, Particle max )
		{
			m_ParticleSys = system;
			m_fLife = life;
			m_fAge = 0;
			m_fEmissionRate = rate;
			m_fEmissionTime = 0;
			m_MinParticle = min;
			m_MaxParticle = max;
			m_ParticleType = particleType;
		}

		/// <summary>
		/// Linear interpolation, where v = 0 gives a and v = 1 gives b; for example, a = 2, b = 6
		/// and v = 0.25 give 3. Callers pass NextDouble values in [0, 1).
		/// </summary>
		internal float FloatLerp( float a, float b, float v )
		{
			return a + ( ( b - a ) * v );
		}

		/// <summary>
		/// Each component gets its own random factor, so the result is a random point in the box
		/// spanned by min and max, not on the line between them.
		/// </summary>
		internal Vector3 RandVector( Vector3 min, Vector3 max )
		{
			return new Vector3( FloatLerp( min.X, max.X, (float)CaveInGame.GameData.Random.NextDouble() ),
								FloatLerp( min.Y, max.Y, (float)CaveInGame.GameData.Random.NextDouble() ),
								FloatLerp( min.Z, max.Z, (float)CaveInGame.GameData.Random.NextDouble() ) );
		}

		/// <summary>
		/// A min.X of -1 acts as a marker: a named colour is picked at random instead of
		/// interpolating RGB, and only alpha is drawn between min.W and max.W. Otherwise each of
		/// the four channels is interpolated separately.
		/// </summary>
		internal Vector4 RandColor( Vector4 min, Vector4 max )
		{
			if( min.X == -1 )
			{
				Color c = Color.White;
				switch( CaveInGame.GameData.Random.Next( 0, 12 ) )
				{
					case 0: c = Color.Aqua; break;
					case 1: c = Color.Yellow; break;
					case 2: c = Color.Blue; break;
					case 3: c = Color.BlueViolet; break;
					case 4: c = Color.Red; break;
					case 5: c = Color.Orange; break;
					case 6: c = Color.OrangeRed; break;
					case 7:	c = Color.Teal; break;
					case 8: c = Color.Pink; break;
					case 9: c = Color.Purple; break;
					case 10: c = Color.Cyan; break;
					case 11: c = Color.Magenta; break;
					case 12: c = Color.Violet; break;
				}
				Vector4 color = c.ToVector4();
				color.W = min.W + ( max.W - min.W ) * (float)CaveInGame.GameData.Random.NextDouble();
				return color;
			}
			else
			{
				return new Vector4(	FloatLerp( min.X, max.X, (float)CaveInGame.GameData.Random.NextDouble() ),
									FloatLerp( min.Y, max.Y, (float)CaveInGame.GameData.Random.NextDouble() ),
									FloatLerp( min.Z, max.Z, (float)CaveInGame.GameData.Random.NextDouble() ),
									FloatLerp( min.W, max.W, (float)CaveInGame.GameData.Random.NextDouble() ) );
			}
		}

		/// <summary>
		/// Ages the emitter and spawns one particle per whole emission interval passed. For
		/// example, with rate 0.1 and 0.25 seconds elapsed from zero, two particles are spawned and
		/// 0.05 carries into the next call. The strict comparison makes an accumulated time exactly
		/// equal to the rate wait for the next update.
		/// </summary>
		public virtual void Update( float elapsedTime )
		{
			if( m_ParticleSys == null ) return;

			if( !IsDead )
			{
				m_fAge += elapsedTime;
				// Clamping keeps CurrentAge at most 1, and IsDead becomes true once the total
				// elapsed time reaches the life.
				if( m_fAge > m_fLife ) m_fAge = m_fLife;
				
				m_fEmissionTime += elapsedTime;
				while( m_fEmissionTime > m_fEmissionRate )
				{
					m_fEmissionTime -= m_fEmissionRate;

					// Every value comes from the shared game random generator, drawn separately,
					// so position, scale, life, colours and velocity vary independently.
					Vector3 position = RandVector( m_MinParticle.Position, m_MaxParticle.Position );
					float scale = FloatLerp( m_MinParticle.Scale, m_MaxParticle.Scale, (float)CaveInGame.GameData.Random.NextDouble() );
					float life = FloatLerp( m_MinParticle.Life, m_MaxParticle.Life, (float)CaveInGame.GameData.Random.NextDouble() );

					Vector4 color1 = RandColor( m_MinParticle.Color1, m_MaxParticle.Color1 );
					Vector4 color2 = RandColor( m_MinParticle.Color2, m_MaxParticle.Color2 );

					Vector3 velocity = RandVector( m_MinParticle.Velocity, m_MaxParticle.Velocity );
									
					Particle p = new Particle( position, scale, life, color1, color2, velocity );

					m_ParticleSys.AddParticle( m_ParticleType, p );

					// With a rate of 0, the loop does not reduce the accumulated time, so this
					// exits after one particle; such an emitter spawns one particle per update
					// that has positive elapsed time, until it dies.
					if( m_fEmissionRate == 0 ) return;
				}
			}
		}
	}
}
