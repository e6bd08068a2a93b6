/*
 * Checks that a SpecialFX object started with StartFX turns game events raised on the shared
 * CaveInGame.GameData into particle changes, and that StopFX unhooks it. Crumble events spawn
 * particles near the event position, and emitter events add or remove emitters. Dynamite events
 * must not throw. The private state of Particles and of the event table is read by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;

namespace CaveIn.Tests
{
    [Collection("Game")]
    public class SpecialFXTests
    {
        readonly GameFixture fixture;

        public SpecialFXTests(GameFixture fixture) { this.fixture = fixture; }

        /// <summary>
        /// GetField returns null for an unknown or non-matching name, so a renamed private field
        /// makes this throw NullReferenceException rather than fail an assertion.
        /// </summary>
        static T Field<T>(Type type, object o, string name)
        {
            return (T)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        [Fact]
        public void EventsReachParticlesUntilStopFX()
        {
            Particles particles = new Particles(fixture.Game);
            SpecialFX fx = new SpecialFX(fixture.Game, particles);
            List<ParticleGroup> groups = Field<List<ParticleGroup>>(typeof(Particles), particles, "m_ParticleGroups");
            fx.StartFX();

            Vector3 pos = new Vector3(100, 0, 200);
            CaveInGame.GameData.Event(new BasicEventColor("RockCrumble", pos, Color.Red));
            List<Particle> crumble = groups[(int)ParticleType.Crumble].m_Particles;
            Assert.NotEmpty(crumble);
            // Every crumble particle must lie within 100 units of the event position, so no
            // particle is spawned far from where the rock crumbled.
            Assert.All(crumble, p => Assert.InRange(Vector3.Distance(p.Position, pos), 0f, 100f));

            Particle ring = new Particle(pos, 10, 1, Vector4.One, Vector3.Zero);
            ParticleEmitter pe = new ParticleEmitter(null, ParticleType.Ring, 10, 0.1f, ring, ring);
            CaveInGame.GameData.Event(new SpecialFXEvent("AddEmitter", pe));
            // The ring group is checked only after this 0.25 second update, which gives the added
            // emitter a step in which it can emit.
            particles.Update(0.25f);
            Assert.Contains(pe, Field<List<ParticleEmitter>>(typeof(Particles), particles, "m_Emitters"));
            Assert.NotEmpty(groups[(int)ParticleType.Ring].m_Particles);
            CaveInGame.GameData.Event(new SpecialFXEvent("RemoveEmitter", pe));
            Assert.DoesNotContain(pe, Field<List<ParticleEmitter>>(typeof(Particles), particles, "m_Emitters"));
            // Assert.All here only raises each dynamite event in turn, and it passes as long as no
            // handler throws.
            Assert.All(new[] { "Dynamite Pickup", "Dynamite Placement", "Dynamite Explode" }, name => CaveInGame.GameData.Event(new BasicEvent(name, pos, "")));

            fx.StopFX();
            Dictionary<string, Delegate> table = Field<Dictionary<string, Delegate>>(typeof(EventClass), CaveInGame.GameData, "eventTable");
            // Each multicast delegate is flattened into its handlers, and none may still target
            // fx, so every handler StartFX added must be gone after StopFX.
            Assert.DoesNotContain(table.Values.Where(d => d != null).SelectMany(d => d.GetInvocationList()), d => d.Target == fx);
        }
    }
}
