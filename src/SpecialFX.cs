using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace CaveIn
{
    /// <summary>
    /// Plays the sounds and particle effects of the game's events. While a play screen is up it
    /// listens for them: each plays its cue and, where the event carries a position, a burst of
    /// particles there. It also hands the entities' emitters to the particle system and plays the
    /// cave's music.
    /// </summary>
    public class SpecialFX
    {
        Particles m_Particles;
        Dictionary<string, EventHandler> m_Handlers;

        Cue m_Music;
        string m_strMusic;
        string m_strMapMusic;

        // Seconds left of the quake's falling dust, and of the pauses that keep the rolling and
        // explosion cues from repeating on every event.
        float m_fQuake;
        float m_fRollQuiet;
        float m_fExplosionQuiet;

        /// <summary>
        /// The tracks ChangeMusic steps through, the cave's own music first.
        /// </summary>
        static string[] s_strMusic = { "Music_Puzzle", "Music_Action", "Music_Tension" };

        static Vector4 k_Dust = new Vector4(0.5f, 0.4f, 0.3f, 0.8f);
        static Vector4 k_White = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
        static Vector4 k_Palette = new Vector4(-1.0f, -1.0f, -1.0f, 1.0f);

        public SpecialFX(Game game, Particles particles)
        {
            m_Particles = particles;

            m_Handlers = new Dictionary<string, EventHandler>();
            m_Handlers.Add("AddEmitter", OnAddEmitter);
            m_Handlers.Add("RemoveEmitter", OnRemoveEmitter);
            m_Handlers.Add("BeakerTouched", OnBeakerTouched);
            m_Handlers.Add("CaveCollapse", OnCaveCollapse);
            m_Handlers.Add("CaveQuake", OnCaveQuake);
            m_Handlers.Add("ChangeMusic", OnChangeMusic);
            m_Handlers.Add("DiamondDie", OnDiamondDie);
            m_Handlers.Add("DiamondPickup", OnDiamondPickup);
            m_Handlers.Add("DiamondSpark", OnDiamondSpark);
            m_Handlers.Add("Dynamite Explode", OnDynamiteExplode);
            m_Handlers.Add("Dynamite Pickup", OnDynamitePickup);
            m_Handlers.Add("Dynamite Placement", OnDynamitePlacement);
            m_Handlers.Add("DynamiteStickLit", OnDynamiteStickLit);
            m_Handlers.Add("DynamiteStickTouched", OnDynamiteStickTouched);
            m_Handlers.Add("Explosion", OnExplosion);
            m_Handlers.Add("ItemSpark", OnItemSpark);
            m_Handlers.Add("MinerCallForHelp", OnMinerCallForHelp);
            m_Handlers.Add("MinerCough", OnMinerCough);
            m_Handlers.Add("MinerDeath", OnMinerDeath);
            m_Handlers.Add("MinerFall", OnMinerFall);
            m_Handlers.Add("MinerInDanger", OnMinerInDanger);
            m_Handlers.Add("MinerKick", OnMinerKick);
            m_Handlers.Add("MinerRescue", OnMinerRescue);
            m_Handlers.Add("MinerRescueTally", OnMinerRescueTally);
            m_Handlers.Add("RockChangedColor", OnRockChangedColor);
            m_Handlers.Add("RockCrumble", OnRockCrumble);
            m_Handlers.Add("RockDropped", OnRockDropped);
            m_Handlers.Add("RockDust", OnRockDust);
            m_Handlers.Add("RockHit", OnRockHit);
            m_Handlers.Add("RockRoll", OnRockRoll);
            m_Handlers.Add("RockThrowerShoot", OnRockThrowerShoot);
            m_Handlers.Add("SpeedUpDone", OnSpeedUpDone);
            m_Handlers.Add("SpeedUpTouched", OnSpeedUpTouched);
            m_Handlers.Add("SteamErupt", OnSteamErupt);
            m_Handlers.Add("TallyEnd", OnTallyEnd);
            m_Handlers.Add("TallyStart", OnTallyStart);
        }

        public void StartFX()
        {
            foreach (KeyValuePair<string, EventHandler> h in m_Handlers)
            {
                CaveInGame.GameData.RegisterEvent(h.Key, h.Value);
            }
        }

        public void StopFX()
        {
            foreach (KeyValuePair<string, EventHandler> h in m_Handlers)
            {
                CaveInGame.GameData.UnregisterEvent(h.Key, h.Value);
            }
            PlayMusic(null);
            m_strMapMusic = null;
        }

        /// <summary>
        /// Starts the cave's music whenever a map with other music is loaded, and drops the
        /// quake's dust from above the camera's target.
        /// </summary>
        public void Update(float elapsedSeconds)
        {
            CaveData cave = CaveInGame.GameData.CaveData;
            if (cave != null && cave.CaveMusic != null && cave.CaveMusic != m_strMapMusic)
            {
                m_strMapMusic = cave.CaveMusic;
                PlayMusic(m_strMapMusic);
            }

            m_fRollQuiet -= elapsedSeconds;
            m_fExplosionQuiet -= elapsedSeconds;
            if (m_fQuake > 0)
            {
                m_fQuake -= elapsedSeconds;
                Burst(ParticleType.Smoke, CaveInGame.Camera.LookAt + Vector3.Up * 250.0f, 2, 250.0f, 10.0f, 1.0f, k_Dust, Vector3.Down * 150.0f, 20.0f);
            }
        }

        /// <summary>
        /// Stops the music playing, if any, and starts the named track (none for null).
        /// </summary>
        void PlayMusic(string strMusic)
        {
            if (m_Music != null && !m_Music.IsDisposed)
            {
                Sound.Stop(m_Music);
            }
            m_Music = null;
            m_strMusic = strMusic;
            if (strMusic != null)
            {
                m_Music = Sound.Play(strMusic);
            }
        }

        /// <summary>
        /// Adds count particles at once within spread of pos. Each is scale to twice that in size,
        /// lives life to twice that, fades from color to clear (a red of -1 picks palette colours)
        /// and moves at vel give or take drift on each axis. A dead emitter does the picking: one
        /// update of a second, at count and a half emissions a second, emits exactly count.
        /// </summary>
        void Burst(ParticleType type, Vector3 pos, int count, float spread, float scale, float life, Vector4 color, Vector3 vel, float drift)
        {
            Vector4 clear = new Vector4(color.X, color.Y, color.Z, 0.0f);
            Particle min = new Particle(pos - new Vector3(spread), scale, life, color, clear, vel - new Vector3(drift));
            Particle max = new Particle(pos + new Vector3(spread), scale * 2.0f, life * 2.0f, color, clear, vel + new Vector3(drift));
            new ParticleEmitter(m_Particles, type, 1.0f, 1.0f / (count + 0.5f), min, max).Update(1.0f);
        }

        static Vector3 Pos(Event e) { return ((BasicEvent)e).Position; }

        void OnAddEmitter(Event e)
        {
            ParticleEmitter pe = ((SpecialFXEvent)e).m_ParticleEmitter;
            pe.ParticleSys = m_Particles;
            m_Particles.AddEmitter(pe);
        }

        void OnRemoveEmitter(Event e)
        {
            m_Particles.RemoveEmitter(((SpecialFXEvent)e).m_ParticleEmitter);
        }

        void OnBeakerTouched(Event e)
        {
            Sound.PlayCue("Beaker_Touched");
            Burst(ParticleType.Stars, Pos(e) + Vector3.Up * 36.0f, 16, 8.0f, 8.0f, 0.5f, k_Palette, Vector3.Up * 60.0f, 80.0f);
        }

        void OnCaveCollapse(Event e)
        {
            Sound.PlayCue("Cave_Collapse");
            Burst(ParticleType.Smoke, Pos(e), 20, 36.0f, 40.0f, 1.0f, k_Dust, Vector3.Up * 40.0f, 40.0f);
            Burst(ParticleType.Crumble, Pos(e) + Vector3.Up * 100.0f, 16, 36.0f, 8.0f, 0.6f, k_Dust, Vector3.Down * 200.0f, 40.0f);
        }

        void OnCaveQuake(Event e)
        {
            Sound.PlayCue("Cave_Quake");
            m_fQuake = 1.5f;
        }

        void OnChangeMusic(Event e)
        {
            PlayMusic(s_strMusic[(Array.IndexOf(s_strMusic, m_strMusic) + 1) % s_strMusic.Length]);
        }

        void OnDiamondDie(Event e)
        {
            Sound.PlayCue("Diamond_Die");
            Burst(ParticleType.BlueShard, Pos(e), 12, 8.0f, 8.0f, 0.4f, k_White, Vector3.Zero, 120.0f);
        }

        void OnDiamondPickup(Event e)
        {
            Sound.PlayCue("Diamond_Pickup");
            Burst(ParticleType.BlueGlow, Pos(e), 8, 8.0f, 40.0f, 0.3f, k_White, Vector3.Up * 60.0f, 30.0f);
            Burst(ParticleType.Stars, Pos(e), 16, 8.0f, 8.0f, 0.5f, k_White, Vector3.Up * 80.0f, 100.0f);
        }

        void OnDiamondSpark(Event e)
        {
            Sound.PlayCue("Diamond_Spark");
            Burst(ParticleType.BlueShard, Pos(e) + Vector3.Up * 36.0f, 6, 4.0f, 6.0f, 0.3f, k_White, Vector3.Zero, 80.0f);
        }

        /// <summary>
        /// The blast's shock wave and smoke come from the "Explosion" pulses of the trigger the
        /// dynamite leaves, so this plays only the cue.
        /// </summary>
        void OnDynamiteExplode(Event e)
        {
            Sound.PlayCue("Dynamite_Explode");
        }

        void OnDynamitePickup(Event e)
        {
            Sound.PlayCue("Dynamite_Pickup");
            Burst(ParticleType.Stars, Pos(e), 16, 8.0f, 8.0f, 0.5f, new Vector4(1.0f, 0.5f, 0.1f, 1.0f), Vector3.Up * 80.0f, 100.0f);
        }

        /// <summary>
        /// The placed stick stands at its tile and its countdown starts: sparks from the fuse and
        /// dust where it was set down.
        /// </summary>
        void OnDynamitePlacement(Event e)
        {
            Sound.PlayCue("Dynamite_Placement");
            Burst(ParticleType.Fuzz, Pos(e) + Vector3.Up * 18.0f, 12, 4.0f, 6.0f, 0.4f, new Vector4(1.0f, 0.8f, 0.2f, 1.0f), Vector3.Up * 40.0f, 60.0f);
            Burst(ParticleType.Smoke, new Vector3(Pos(e).X, 0.0f, Pos(e).Z), 4, 16.0f, 15.0f, 0.5f, k_Dust, Vector3.Up * 20.0f, 20.0f);
        }

        void OnDynamiteStickLit(Event e)
        {
            Sound.PlayCue("Dynamite_Lit");
            Burst(ParticleType.Fuzz, Pos(e), 12, 4.0f, 6.0f, 0.4f, new Vector4(1.0f, 0.8f, 0.2f, 1.0f), Vector3.Up * 40.0f, 60.0f);
        }

        void OnDynamiteStickTouched(Event e)
        {
            Sound.PlayCue("Dynamite_Touched");
            Burst(ParticleType.Stars, Pos(e) + Vector3.Up * 36.0f, 10, 8.0f, 8.0f, 0.4f, new Vector4(1.0f, 0.5f, 0.1f, 1.0f), Vector3.Up * 60.0f, 60.0f);
        }

        /// <summary>
        /// Pulses ten times a second while the blast grows; its radius sizes the shock wave.
        /// </summary>
        void OnExplosion(Event e)
        {
            BasicEventFloat ev = (BasicEventFloat)e;
            if (m_fExplosionQuiet <= 0)
            {
                Sound.PlayCue("Explosion");
                m_fExplosionQuiet = 1.0f;
            }
            Burst(ParticleType.SWave, ev.Position + Vector3.Up * 4.0f, 1, 0.0f, ev.Param, 0.2f, new Vector4(1.0f, 0.6f, 0.2f, 1.0f), Vector3.Zero, 0.0f);
            Burst(ParticleType.Smoke, ev.Position, 6, ev.Param * 0.5f, 40.0f, 0.6f, new Vector4(1.0f, 0.5f, 0.2f, 0.8f), Vector3.Up * 80.0f, 40.0f);
        }

        void OnItemSpark(Event e)
        {
            Sound.PlayCue("Item_Spark");
            Burst(ParticleType.Stars, Pos(e) + Vector3.Up * 36.0f, 10, 8.0f, 6.0f, 0.4f, k_Palette, Vector3.Zero, 80.0f);
        }

        void OnMinerCallForHelp(Event e)
        {
            Sound.PlayCue("Miner_Help");
            Burst(ParticleType.Help, Pos(e), 1, 0.0f, 60.0f, 1.0f, k_White, Vector3.Up * 30.0f, 0.0f);
        }

        void OnMinerCough(Event e)
        {
            Sound.PlayCue("Miner_Cough");
            Burst(ParticleType.Smoke, Pos(e) + Vector3.Up * 50.0f, 4, 4.0f, 10.0f, 0.6f, new Vector4(0.5f, 0.8f, 0.3f, 0.6f), Vector3.Up * 30.0f, 20.0f);
        }

        void OnMinerDeath(Event e)
        {
            Sound.PlayCue("Miner_Death");
            Burst(ParticleType.Nooo, Pos(e), 1, 0.0f, 60.0f, 1.0f, k_White, Vector3.Up * 30.0f, 0.0f);
        }

        void OnMinerFall(Event e)
        {
            Sound.PlayCue("Miner_Ahh");
            Burst(ParticleType.Ahhh, Pos(e) + Vector3.Up * 100.0f, 1, 0.0f, 60.0f, 1.0f, k_White, Vector3.Up * 30.0f, 0.0f);
        }

        void OnMinerInDanger(Event e)
        {
            Sound.PlayCue("Miner_InDanger");
            Burst(ParticleType.Ring2, Pos(e) + Vector3.Up * 2.0f, 1, 0.0f, 60.0f, 0.3f, new Vector4(1.0f, 0.2f, 0.1f, 1.0f), Vector3.Zero, 0.0f);
        }

        /// <summary>
        /// Chips of the kicked rock's colour fly off in the kick's direction.
        /// </summary>
        void OnMinerKick(Event e)
        {
            BasicEventColorDir ev = (BasicEventColorDir)e;
            Sound.PlayCue("Miner_Kick");
            Burst(ParticleType.Crumble, ev.Position + Vector3.Up * 36.0f, 8, 8.0f, 6.0f, 0.3f, ev.Param.ToVector4(), ev.Dir * 150.0f, 60.0f);
        }

        void OnMinerRescue(Event e)
        {
            Sound.PlayCue("Miner_Rescue");
            Burst(ParticleType.Ring, Pos(e) + Vector3.Up * 2.0f, 3, 0.0f, 40.0f, 0.5f, new Vector4(0.9f, 0.6f, 0.1f, 1.0f), Vector3.Up * 80.0f, 0.0f);
            Burst(ParticleType.Stars, Pos(e) + Vector3.Up * 50.0f, 16, 8.0f, 8.0f, 0.6f, k_Palette, Vector3.Up * 80.0f, 80.0f);
        }

        void OnMinerRescueTally(Event e)
        {
            Sound.PlayCue("Miner_Rescue_Tally");
        }

        void OnRockChangedColor(Event e)
        {
            Sound.PlayCue("Rock_ChangeColor");
            Burst(ParticleType.Stars, Pos(e) + Vector3.Up * 36.0f, 6, 16.0f, 8.0f, 0.4f, k_Palette, Vector3.Up * 40.0f, 40.0f);
        }

        void OnRockCrumble(Event e)
        {
            BasicEventColor ev = (BasicEventColor)e;
            Sound.PlayCue("Rock_Crumble");
            Burst(ParticleType.Crumble, ev.Position + Vector3.Up * 36.0f, 16, 24.0f, 8.0f, 0.5f, ev.Param.ToVector4(), Vector3.Up * 60.0f, 120.0f);
            Burst(ParticleType.Smoke, ev.Position, 6, 24.0f, 30.0f, 0.8f, k_Dust, Vector3.Up * 30.0f, 20.0f);
        }

        void OnRockDropped(Event e)
        {
            BasicEventColor ev = (BasicEventColor)e;
            Sound.PlayCue("Rock_Dropped");
            Burst(ParticleType.SWave, new Vector3(ev.Position.X, 2.0f, ev.Position.Z), 1, 0.0f, 72.0f, 0.3f, ev.Param.ToVector4(), Vector3.Zero, 0.0f);
            Burst(ParticleType.Smoke, new Vector3(ev.Position.X, 0.0f, ev.Position.Z), 8, 30.0f, 20.0f, 0.6f, k_Dust, Vector3.Up * 20.0f, 40.0f);
        }

        void OnRockDust(Event e)
        {
            Sound.PlayCue("Rock_Dust");
            Burst(ParticleType.Smoke, Pos(e), 3, 20.0f, 15.0f, 0.5f, k_Dust, Vector3.Up * 20.0f, 20.0f);
        }

        void OnRockHit(Event e)
        {
            BasicEventColor ev = (BasicEventColor)e;
            Sound.PlayCue("Rock_Hit");
            Burst(ParticleType.Crumble, ev.Position + Vector3.Up * 36.0f, 6, 16.0f, 6.0f, 0.3f, ev.Param.ToVector4(), Vector3.Zero, 80.0f);
        }

        /// <summary>
        /// Raised many times a second while a rock rolls, so the cue repeats at most twice a
        /// second; the dust follows every event.
        /// </summary>
        void OnRockRoll(Event e)
        {
            if (m_fRollQuiet <= 0)
            {
                Sound.PlayCue("Rock_Roll");
                m_fRollQuiet = 0.5f;
            }
            Burst(ParticleType.Smoke, Pos(e), 1, 16.0f, 10.0f, 0.4f, k_Dust, Vector3.Up * 10.0f, 10.0f);
        }

        void OnRockThrowerShoot(Event e)
        {
            Sound.PlayCue("RockThrower_Shoot");
        }

        void OnSpeedUpDone(Event e)
        {
            Sound.PlayCue("SpeedUp_Done");
            Burst(ParticleType.Smoke, Pos(e), 4, 8.0f, 15.0f, 0.5f, new Vector4(0.8f, 0.8f, 0.2f, 0.6f), Vector3.Up * 30.0f, 20.0f);
        }

        void OnSpeedUpTouched(Event e)
        {
            Sound.PlayCue("SpeedUp_Touched");
            Burst(ParticleType.Beams, Pos(e), 8, 16.0f, 8.0f, 0.5f, new Vector4(1.0f, 1.0f, 0.3f, 1.0f), Vector3.Up * 120.0f, 20.0f);
        }

        void OnSteamErupt(Event e)
        {
            Sound.PlayCue("Steam_Erupt");
            Burst(ParticleType.Smoke, Pos(e), 10, 16.0f, 30.0f, 0.6f, k_White, Vector3.Up * 150.0f, 60.0f);
        }

        void OnTallyEnd(Event e)
        {
            Sound.PlayCue("Tally_End");
        }

        void OnTallyStart(Event e)
        {
            Sound.PlayCue("Tally_Start");
        }
    }
}
