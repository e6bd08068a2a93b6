using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CaveIn
{
    /// <summary>
    /// More information please see http://www.gamedev.net/reference/design/features/behindblueeyes/
    /// </summary>
    public class Behavior
	{
        /// <summary>The height of a rock's centre on the floor, and the size of a blast.</summary>
        public const float FullSize = 36.0f;

        /// <summary>
        /// Set once in the constructor and never replaced, so a behavior stays bound to the same
        /// entity for its whole life.
        /// </summary>
        Entity entity;
        public Entity Entity
        {
            get { return entity; }
        }

        /// <summary>
        /// Subclass constructors run after this, so Entity is already usable in them, as the
        /// snapping and casting constructors rely on.
        /// </summary>
        public Behavior (Entity e)
        {
            entity = e;
        }

        ~Behavior() 
        {
        }

        /// <summary>
        /// Called when behavior is about to become active
        /// </summary>
        public virtual void Start(Behavior lastBehavior) {}

        /// <summary>
        /// Called when behavior is about to become inactive
        /// </summary>
        public virtual void End(Behavior nextBehavior) {}

        // IsRendered() is called to check if this behavior should be rendered out
        // subclass specific
        virtual public bool IsRendered() { return false; }

        // Update() is called once per frame when Behavior is active
        // subclass specific
        virtual public void Update(TimeSpan time, TimeSpan elapsedTime) {}
        
        // Render() is called once per frame when Behavior is drawn
        // subclass specific
        virtual public void Render(EntityRenderer renderer) {}
        
        // HandleCollision() is called when Entity associated with this Behavior is colliding with someone else
        // suclass specific
        virtual public void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2) {}
    }
}
