/*
 * Drives single entities of a story level through the game screen and checks the behaviour each
 * one ends in. Each test but the last rebuilds level 11 through Level11, which resets the shared
 * GameData, enters a GameScreen and steps it in 0.05 s frames until the player's miner takes user
 * input. The tests then change tiles, air or entities on that live data and step again with
 * Drive.Step, holding keys where needed. The class shares the Game collection's fixture, so state
 * left in CaveInGame.GameData carries over from test to test.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace CaveIn.Tests
{
    /// <summary>The entities' behaviours on a story level (11: steam, a pit tile, two trapped miners), as the game screen drives them.</summary>
    [Collection("Game")]
    public class BehaviorTests
    {
        /// <summary>
        /// The fixture's game, passed to every Drive.Step call so screens update against it.
        /// </summary>
        readonly CaveInGame game;

        public BehaviorTests(GameFixture fixture)
        {
            game = fixture.Game;
            // Held keys in these tests are player one's, so player one must be the active pad
            // before any screen reads input.
            Screen.SetActivePlayerIndex(PlayerIndex.One);
        }

        static GameData Data { get { return CaveInGame.GameData; } }

        /// <summary>
        /// The first miner whose iParam4 is below 2; First throws if the level has none.
        /// </summary>
        static Miner Player { get { return Data.EntityList.OfType<Miner>().First(m => m.Desc.iParam4 < 2); } }

        // Level 11 started as a new story game, played until the player has control.
        Screen Level11()
        {
            Data.NewGame(2);
            Data.Level = 11;
            Screen screen = new GameScreen(game);
            screen.OnEnterScreen(null);
            // Up to 200 frames of 0.05 s, 10 s of game time, for the intro to hand over control;
            // the assert after the loop fails the test if it never does.
            for (int i = 0; i < 200 && !(Player.Behavior is Behavior_MinerUserInput); i++)
                screen = Drive.Step(game, screen, 0.05f);
            Assert.IsType<Behavior_MinerUserInput>(Player.Behavior);
            return screen;
        }

        static Vector3 Tile(int x, int z)
        {
            Vector3 pos = Vector3.Zero;
            // GetWorldPosition writes into pos by ref, so pos starts at zero and the filled value
            // is returned.
            Data.CaveData.GetWorldPosition(x, z, ref pos);
            return pos;
        }

        [Fact]
        public void TrappedMinersFaceTheCameraWithAUnitFacing()
        {
            // One further frame after control starts; only the updates it runs matter, not the
            // returned screen.
            Screen screen = Drive.Step(game, Level11(), 0.05f);
            Miner trapped = Data.EntityList.OfType<Miner>().First(m => m.Behavior is Behavior_MinerCallForHelp);
            // The facing must have unit length within 0.001, so a zero or unnormalised vector
            // fails.
            Assert.InRange(trapped.FaceDir.Length(), 0.999f, 1.001f);
        }

        [Fact]
        public void MinerStepsIntoAPitAndFallsEvenWhenKickingThatFrame()
        {
            Screen screen = Level11();
            Data.CaveData.SetNoFall(4, 5, false);   // the pit tile gives way
            Player.Transform.Position = Tile(4, 5);
            // V is held during the same frame the miner stands on the pit, so the fall has to win
            // over the kick started that frame.
            screen = Drive.Step(game, screen, 0.05f, Keys.V);
            Assert.IsType<Behavior_MinerFalling>(Player.Behavior);
        }

        [Fact]
        public void MinerOutOfAirDiesOnceAndTheDeathPlaysOn()
        {
            Screen screen = Level11();
            Player.Air = 0.01f;
            Player.BadAir = true;   // as a gas cloud sets it
            screen = Drive.Step(game, screen, 0.05f);
            Behavior death = Player.Behavior;
            Assert.IsType<Behavior_MinerDeath>(death);
            screen = Drive.Step(game, screen, 0.05f);
            // Assert.Same rather than IsType: the second frame must keep the very same death
            // behaviour object, not start a new death.
            Assert.Same(death, Player.Behavior);
        }

        [Fact]
        public void CaveInTriggerInAFullCaveDropsNothingAndGoesOn()
        {
            Screen screen = Level11();
            // Marking every tile occupied leaves the cave-in no free tile to drop a rock on.
            for (int x = 0; x < Data.CaveData.CaveSizeX; x++)
                for (int z = 0; z < Data.CaveData.CaveSizeZ; z++)
                    Data.CaveData.SetOccupied(x, z, true);
            EntityDesc desc = new EntityDesc();
            desc.type = EntityType.Trigger_CaveIn;
            desc.fParam1 = 0.1f;   // fires after 0.1 s, then every fParam3 seconds
            desc.fParam3 = 5f;
            desc.iParam4 = 3;      // every free tile at once
            Entity trigger = Data.CreateEntity(desc);
            for (int i = 0; i < 10; i++)
                screen = Drive.Step(game, screen, 0.05f);
            // Ten 0.05 s frames make 0.5 s. Firing at 0.1 s resets the wait to 5 s, so about 4.6 s
            // is left, inside the 4 to 5 range.
            Assert.InRange(((Behavior_TriggerCaveIn)trigger.Behavior).TimeLeft, 4f, 5f);   // it fired and waits again
        }

        [Theory]
        [InlineData(90f, 1f)]
        [InlineData(270f, -1f)]
        public void RockThrowerPlaysAlongItsFacingAndFreesItsTileWhenRemoved(float facing, float x)
        {
            Level11();
            EntityDesc desc = new EntityDesc();
            desc.type = EntityType.RockThrower;
            desc.x = 5;
            desc.z = 5;
            // A facing of 90 is expected to give +X and 270 to give -X, both for the play
            // direction and for the turret.
            desc.fParam4 = facing;
            RockThrower thrower = (RockThrower)Data.CreateEntity(desc);
            thrower.InUse = true;
            Assert.Equal(new Vector3(x, 0, 0), Data.PlayDirection);
            // Vector3.Round absorbs float error from turning the angle into a direction, such as
            // cos 90° not being exactly zero.
            Assert.Equal(new Vector3(x, 0, 0), Vector3.Round(thrower.GetTurretDirection()));
            thrower.InUse = false;

            // The thrower is taken out of use first and then removed; tile (5,5), where it stood,
            // must be free afterwards.
            Data.RemoveEntity(thrower);
            Assert.False(Data.CaveData.IsOccupied(5, 5));
        }

        [Fact]
        public void SpheresAtOneCentreArePartedAlongADirection()
        {
            Vector3 p0 = Vector3.Zero, p1 = Vector3.Zero;
            // Two colliders of radius 24 share one centre. SphereVsSphere must report contact and
            // write positions that are not NaN, even though the offset between the centres has
            // zero length. The positions must end exactly 48 apart, the sum of the radii.
            Assert.True(new Collider(null, 24f).SphereVsSphere(new Collider(null, 24f), ref p0, ref p1));
            Assert.False(float.IsNaN(p0.X) || float.IsNaN(p1.X));
            Assert.Equal(48f, (p0 - p1).Length());
        }
    }
}
