namespace CaveIn
{
    /// <summary>
    /// Game-wide tuning values.
    /// </summary>
    public static class GameDefs
    {
        /// <summary>Seconds between two dust puffs of a rolling rock.</summary>
        public const float DefaultEffectEmissionRate = 0.05f;
    }
}
