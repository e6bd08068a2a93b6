namespace CaveIn
{
    /// <summary>
    /// This is an entity that miners can pass through (like dynamite)
    /// </summary>
    public class PassableEntity : Entity
    {
        /// <summary>
        /// Miner collisions with these skip the push-out, so miners walk through.
        /// </summary>
        public PassableEntity(EntityDesc entityDesc)
            : base(entityDesc)
        {

        }
    }
}
