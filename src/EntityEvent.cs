/*
 * An event that carries, besides its name, the entity it concerns.
 */
namespace CaveIn
{
	public class EntityEvent : Event
	{
		Entity m_Entity;
		
		public EntityEvent( string eventName, Entity entity ) : base( eventName )
		{
			m_Entity = entity;
		}
		
		public Entity Entity
		{
			get
			{
				return m_Entity;
			}
		}
		
	}
}
