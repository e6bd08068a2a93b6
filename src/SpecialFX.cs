using Microsoft.Xna.Framework;

namespace CaveIn
{
    /// <summary>
    /// Plays the sounds and particle effects of the game's events.
    /// </summary>
    public class SpecialFX
    {
        public SpecialFX(Game game, Particles particles) { }

        public void StartFX() { }
        public void StopFX() { }
        public void Update(float elapsedSeconds) { }
    }
}
