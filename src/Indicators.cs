/*
 * Draws small camera-facing marker sprites at world positions, with one textured quad per queued
 * position. Callers queue positions through Render(type, position), which appends to the list
 * whose index is the type cast to int. The parameterless Render then draws every queued quad and
 * empties the lists, so a marker must be queued again each frame to stay visible. Textures and
 * position lists are built in parallel in the constructor, so the nth texture belongs to the nth
 * list.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

#pragma warning disable 1591

namespace CaveIn
{
	public class Indicators
	{
		/// <summary>
		/// Edge length of every indicator quad in world units; each corner sits half of it, 18
		/// units, from the centre along both camera axes.
		/// </summary>
		const float					k_fIndicatorScale = 36.0f;
		Game						m_GameInstance;
		List<Texture2D>				m_Sprites;
		/// <summary>
		/// One list of queued world positions per sprite texture, indexed by the indicator type
		/// cast to int; filled between frames and emptied by Render().
		/// </summary>
		List< List<Vector3> >		m_Indicators;

		/// <summary>
		/// Capacity in quads of the vertex array; with 1, the array holds exactly the six vertices
		/// of a single quad, which Render() rewrites for every indicator.
		/// </summary>
		int							m_iMaxSprites = 1;
		
		VertexPositionColorTexture[]       m_VertexArray;
		VertexBuffer                       m_VB;
		VertexDeclaration                  m_VertexDeclaration;
		Effect                             effect;
		EffectParameter                    paramL2S;
		EffectParameter                    paramTexDiffuse;
        EffectParameter                    paramAmbient;

		public Indicators( Game game )
		{
			m_GameInstance = game;
			m_Indicators = new List<List<Vector3>>();

			// With no game, no textures, effect or lists are created; m_Indicators then stays
			// empty, which makes the parameterless Render() return at once.
			if( game != null )
			{
				IGraphicsDeviceService pGraphics = (IGraphicsDeviceService)game.Services.GetService( typeof( IGraphicsDeviceService ) );
				m_VertexArray = new VertexPositionColorTexture[m_iMaxSprites*6];
				// Texture coordinates are set once here, and Render() only rewrites positions and
				// colours. Vertices 0-2 and 3-5 form two triangles that share the (0,1)-(1,0)
				// edge, together covering the unit square.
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

				// Load order fixes which texture each indicator type gets: the type cast to int
				// indexes both this list and m_Indicators, so a texture's position here must match
				// the int value of the type it serves.
				m_Sprites = new List<Texture2D>();
                m_Sprites.Add(CaveInGame.ContentManager.Load<Texture2D>(CaveInGame.Settings.MediaPath + @"Textures\Sprites\Exclamation"));
                m_Sprites.Add(CaveInGame.ContentManager.Load<Texture2D>(CaveInGame.Settings.MediaPath + @"Textures\Sprites\Sick1"));
                m_Sprites.Add(CaveInGame.ContentManager.Load<Texture2D>(CaveInGame.Settings.MediaPath + @"Textures\Sprites\Sick2"));
                m_Sprites.Add(CaveInGame.ContentManager.Load<Texture2D>(CaveInGame.Settings.MediaPath + @"Textures\Sprites\Sick3"));
                m_Sprites.Add(CaveInGame.ContentManager.Load<Texture2D>(CaveInGame.Settings.MediaPath + @"Textures\Sprites\Fuzz"));
				// One position list per texture keeps m_Indicators and m_Sprites the same length,
				// which the draw loop relies on when it indexes m_Sprites by list number.
				for (int i = 0; i < m_Sprites.Count; i++)
				{
					m_Indicators.Add(new List<Vector3>());
				}
					
				effect = CaveInGame.ContentManager.Load<Effect>( CaveInGame.Settings.MediaPath + @"shaders\particle" );
				paramL2S = effect.Parameters["matrixL2S"];
				// Unlike Particles, this sets the filtered technique.
				effect.CurrentTechnique = effect.Techniques["DefaultWithFiltering"];

				paramTexDiffuse = effect.Parameters["textureDiffuse"];
				paramAmbient = effect.Parameters["colorAmbient"];
			}
		}

		public void Update( float elapsedTime )
		{
		}

		/// <summary>
		/// Queues instead of drawing: the position is appended and drawn by the next parameterless
		/// Render() call.
		/// </summary>
		public void Render(  IndicatorType type, Vector3 position )
		{
	        m_Indicators[(int)type].Add(  position );		
		}

		public void Render()
		{
			if( m_Indicators.Count == 0 )
			{
				return;
			}

			IGraphicsDeviceService pGraphics = (IGraphicsDeviceService)m_GameInstance.Services.GetService( typeof( IGraphicsDeviceService ) );
			GraphicsDevice pDevice = pGraphics.GraphicsDevice;
			

			int nIndex = 0;
			

			// The inverse of the view matrix is the camera's world transform, so its Left, Up,
			// Right and Down vectors are the camera axes in world space, which keep each quad
			// facing the camera.
			Matrix cameraMatrix = CaveInGame.Camera.View;
			Matrix cameraMatrixInverse = Matrix.Invert( cameraMatrix );
			
			// Ambient colour comes from the first light if there is one; otherwise the parameter
			// keeps whatever value it was last given.
			if( Light.Lights.Count > 0 )
			{
				paramAmbient.SetValue( Light.Lights[0].AmbientColor.ToVector4() );
			}
			paramL2S.SetValue( CaveInGame.Camera.View * CaveInGame.Camera.Projection );
			int index;
			// nIndex advances in step with the lists, so it selects the matching texture and
			// identifies the type for the blend choice.
			foreach( List<Vector3> pos in m_Indicators )
			{
				paramTexDiffuse.SetValue( m_Sprites[ nIndex ] );
				foreach( Vector3 p in pos )
				{
				
					// index stays 0 because the array holds a single quad, which each position
					// overwrites before its own draw call.
					index = 0;
					Color c = Color.White;
					// With the scale of 36, the first vertex is p moved 18 units left and 18 up in
					// camera space; the triangles are (top-left, bottom-left, top-right) and
					// (top-right, bottom-left, bottom-right).
					m_VertexArray[index    ].Position = p + ( cameraMatrixInverse.Left + cameraMatrixInverse.Up   ) * 0.5f * k_fIndicatorScale;
					m_VertexArray[index + 1].Position = p + ( cameraMatrixInverse.Left + cameraMatrixInverse.Down ) * 0.5f * k_fIndicatorScale;
					m_VertexArray[index + 2].Position = p + ( cameraMatrixInverse.Right + cameraMatrixInverse.Up   ) * 0.5f * k_fIndicatorScale;
					m_VertexArray[index + 3].Position = p + ( cameraMatrixInverse.Right + cameraMatrixInverse.Up   ) * 0.5f * k_fIndicatorScale;
					m_VertexArray[index + 4].Position = p + ( cameraMatrixInverse.Left + cameraMatrixInverse.Down ) * 0.5f * k_fIndicatorScale;
					m_VertexArray[index + 5].Position = p + ( cameraMatrixInverse.Right + cameraMatrixInverse.Down ) * 0.5f * k_fIndicatorScale;
					m_VertexArray[index    ].Color = c;
					m_VertexArray[index + 1].Color = c;
					m_VertexArray[index + 2].Color = c;
					m_VertexArray[index + 3].Color = c;
					m_VertexArray[index + 4].Color = c;
					m_VertexArray[index + 5].Color = c;

					pDevice.VertexDeclaration = m_VertexDeclaration;
					
					// Each indicator gets its own effect Begin/End and draw call, because the
					// six-vertex array is reused and is passed straight from memory by
					// DrawUserPrimitives.
					effect.Begin();
                    int iPass;
					for( iPass = 0; iPass < effect.CurrentTechnique.Passes.Count; iPass++ )
					{
						effect.CurrentTechnique.Passes[iPass].Begin();
						
						pDevice.RenderState.AlphaBlendEnable = true;
						pDevice.RenderState.BlendFunction = BlendFunction.Add;
						// Light indicators blend additively, keeping the destination at full
						// weight so they brighten what lies behind them; all other types use
						// standard alpha blending.
						if( nIndex == (int)IndicatorType.Light )
						{
							pDevice.RenderState.SourceBlend = Blend.SourceAlpha;
							pDevice.RenderState.DestinationBlend = Blend.One;
						}
						else
						{
							pDevice.RenderState.SourceBlend = Blend.SourceAlpha;
							pDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
						}

						pDevice.DrawUserPrimitives<VertexPositionColorTexture>( PrimitiveType.TriangleList, m_VertexArray, 0, 2 );

						effect.CurrentTechnique.Passes[iPass].End();
					}
					effect.End();

				}
				nIndex++;
				// Clearing after drawing means a position queued once is drawn in exactly one
				// frame.
				pos.Clear();
			}
			// Leaves the device in standard alpha blending in case the last list drawn was
			// additive.
			pDevice.RenderState.SourceBlend = Blend.SourceAlpha;
			pDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

		}
	}

}
