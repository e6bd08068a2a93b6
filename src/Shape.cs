/*
 * Base for drawable geometry: it keeps the constructor's Game for subclasses, and its Create,
 * OnCreateDevice, Render and Dispose(bool) hooks do nothing until a subclass overrides them.
 */
using System;
using Microsoft.Xna.Framework;

namespace CaveIn
{
    /// <summary>
    /// Base of a drawable piece of geometry that owns device resources.
    /// </summary>
    public class Shape : IDisposable
    {
        Game game;

        protected Game GameInstance
        {
            get { return game; }
        }

        public Shape(Game game)
        {
            this.game = game;
        }

        public virtual void Create()
        {
        }

        public virtual void OnCreateDevice()
        {
        }

        public virtual void Render()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose passes true here; the base holds nothing to free, so overrides release their own
        /// resources in this method.
        /// </summary>
        protected virtual void Dispose(bool all)
        {
        }
    }
}
