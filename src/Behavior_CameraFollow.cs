using System;

namespace CaveIn
{
	/// <summary>
	/// Camera behavior for a CameraMan entity that tracks another entity, with an overhead
	/// rock-thrower view and a fixed whole-cave view.
	/// </summary>
	public class Behavior_CameraFollow : Behavior
	{
		Entity m_AttachedEntity;
	
		float 	m_Dist = 250.0f;        
		float 	m_Height = 350.0f;
        
		bool	m_bRockThrowerMode;
		bool	m_b3rdPerson;
		
		public Behavior_CameraFollow( Entity e, Entity attached ) : base( e )
		{
			m_AttachedEntity = attached;
		}
				
		~Behavior_CameraFollow()
		{
		}
				
		public Entity GetAttachedEntity()
		{
			return m_AttachedEntity;	
		}
		
		public override void Start( Behavior lastBehavior )
		{
			CaveInGame.GameData.RegisterEvent( "RockThrowerInUse", OnRockThrowerInUse );
			CaveInGame.GameData.RegisterEvent( "RockThrowerNotInUse", OnRockThrowerNotInUse );
		}
		
		public override void End( Behavior nextBehavior )
		{
			CaveInGame.GameData.UnregisterEvent( "RockThrowerInUse", OnRockThrowerInUse );
			CaveInGame.GameData.UnregisterEvent( "RockThrowerNotInUse", OnRockThrowerNotInUse );
		}
		
		public override void Update(TimeSpan time, TimeSpan elapsedTime)
		{
			// Update assumes the owning entity is a CameraMan; any other entity type gives a null
			// cman and the first assignment throws.
			CameraMan cman = ( this.Entity as CameraMan );			
			Microsoft.Xna.Framework.Vector3 pos = new Microsoft.Xna.Framework.Vector3( m_AttachedEntity.Transform.Position.X, m_AttachedEntity.Transform.Position.Y, m_AttachedEntity.Transform.Position.Z );			
			// Horizontal clamp range in world units, 72 per tile. With CaveSizeX = 20, fLimit =
			// 720, fXMin = 216 and fXMax = max(1224, 720) = 1224, so the look-at X stays within
			// 216..1224.
			float fLimit = ((float)CaveInGame.GameData.CaveData.CaveSizeX * CaveData.sizeTile *0.5f);
			float fXMin = Math.Min( CaveData.sizeTile * 3.0f, fLimit );
			// When the cave is narrow, fLimit wins both Min and Max; for CaveSizeX = 4, fXMin =
			// fXMax = 144, which pins the camera to the cave's centre column.
			float fXMax = Math.Max( (float)(CaveInGame.GameData.CaveData.CaveSizeX-3) * CaveData.sizeTile, fLimit );
	
				
			// Rock-thrower mode takes priority over third-person mode, and the event handlers
			// toggle it at any time.
			if( m_bRockThrowerMode )
			{		
				// Locked to the miner, up in the air
				pos.Y += m_Height * 0.85f;
				
				cman.LookAt = pos;
	
				// back up
				pos -= ( m_AttachedEntity.FaceDir + new Microsoft.Xna.Framework.Vector3( 0, -1.15f, 0 ) ) * 80.0f;
				
				cman.Transform.Position = pos;				
	
	
			}
			else if ( m_b3rdPerson )
			{
				// This view looks at the cave centre from a fixed height and distance. For a
				// 20-tile side, the centre is 10 * 72 = 720.
				float fX = ((float)(CaveInGame.GameData.CaveData.CaveSizeX >> 1) * CaveData.sizeTile);
				float fZ = ((float)(CaveInGame.GameData.CaveData.CaveSizeZ >> 1) * CaveData.sizeTile);
				cman.LookAt = new Microsoft.Xna.Framework.Vector3( fX, 0.0f, fZ );
				cman.Transform.Position = new Microsoft.Xna.Framework.Vector3( fX, 100.0f + m_Height * 2.0f, fZ + m_Dist * 2.0f  );
			}
			else
			{
				// Clamp Look At to play area
				pos.X = Math.Min( Math.Max( fXMin, pos.X ), fXMax );
				pos.Y = 0;
				// The look-at Z stops four tiles short of the far edge. The camera position below
				// is then allowed up to the full cave depth, because it sits m_Dist behind the
				// target.
				pos.Z = Math.Min( Math.Max( 0.0f, pos.Z ), ((CaveInGame.GameData.CaveData.CaveSizeZ-4) * CaveData.sizeTile) );
				
				cman.LookAt = pos;
				
				// Clamp camera position to bounds			
				pos += new Microsoft.Xna.Framework.Vector3( 0, m_Height, m_Dist );
				
				pos.X = Math.Min( Math.Max( fXMin, pos.X ), fXMax );
				pos.Z = Math.Min( Math.Max( 0.0f, pos.Z ), (CaveInGame.GameData.CaveData.CaveSizeZ) * CaveData.sizeTile );
				cman.Transform.Position = pos;
			}
							
			
		}

		
		void OnRockThrowerInUse( Event e ) 
		{			
			m_bRockThrowerMode = true;			
			
		}
			
		void OnRockThrowerNotInUse( Event e ) 
		{
			m_bRockThrowerMode = false;			
			
		}
		
	}
}
