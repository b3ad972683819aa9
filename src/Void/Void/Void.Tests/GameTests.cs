/*
 * Runs the real game one frame at a time and checks its state. A single Game instance, built once
 * in the static constructor, is shared by every test. Most tests write a small level file, restart
 * into it and feed scripted key states through Input.readKeyboard. All game state lives in Game's
 * static fields, so the tests rely on xUnit running the methods of one class one at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tools.it.Tests {
    public class GameTests {
        private static Game game;

        /// <summary>
        /// RunOneFrame first runs the game's initialisation, whose LoadContent calls RestartLevel,
        /// so Game's statics are filled before any test touches them.
        /// </summary>
        static GameTests() {
            game = new Game();
            game.RunOneFrame();
        }

        private static void Frames(int count, params Keys[] keys) {
            // The given keys count as held on every frame of this call; with no keys every key
            // reads as released, since each frame reads the keyboard through this delegate.
            Game.input.readKeyboard = () => new KeyboardState(keys);
            for (int i = 0; i < count; i++) {
                game.RunOneFrame();
            }
        }

        private static void Load(int level, params string[] lines) {
            if (lines.Length > 0) {
                // The file goes into Content/Levels under the build output, where RestartLevel
                // looks for it. With no lines, the file already there (such as level 0) is used
                // unchanged.
                File.WriteAllLines(Path.Combine(AppContext.BaseDirectory, "Content", "Levels", level + ".txt"), lines);
            }
            Game.currentLevel = level;
            Game.RestartLevel();
            // Sixty idle frames let the orb settle onto its column before the test acts.
            Frames(60);
        }

        // Space restarts the level only when the orb is dead; alive it jumps.
        private static bool IsDead() {
            Player before = Game.player;
            Frames(1, Keys.Space);
            return Game.player != before;
        }

        // Runs frames until the condition holds or 5 seconds pass; returns how many jumps began.
        private static int FramesUntil(Func<bool> condition, params Keys[] keys) {
            int jumps = 0;
            Stopwatch time = Stopwatch.StartNew();
            do {
                float before = Game.player.myBody.velocity.Y;
                Frames(1, keys);
                // At 1/60 s per frame, gravity of 15 adds only about 0.25 to the vertical
                // velocity, so a drop of more than 8 in one frame is counted as a jump impulse.
                jumps += Game.player.myBody.velocity.Y < before - 8 ? 1 : 0;
            } while (!condition() && time.ElapsedMilliseconds < 5000);
            return jumps;
        }

        [Fact]
        public void StartsOnLevelZeroWithTheOrbAliveOnTheFirstColumn() {
            Load(0);
            Assert.IsType<ColumnSmall>(Game.terrain[0]);
            Assert.Single(Game.signManager.signs);
            Assert.Equal(70, Game.player.position.X, 1);
            Assert.Equal(534.5f - 32, Game.player.position.Y, 1);
            // This also shows that Space does not restart a live orb.
            Assert.False(IsDead());
        }

        [Fact]
        public void RollsAndJumpsOncePerLandingAndNotWithin650Milliseconds() {
            Load(90, "columnSmall 0", "columnExtraTall 140");
            float x = Game.player.position.X;
            Frames(10, Keys.D);
            Assert.True(Game.player.position.X > x + 5);
            Frames(60);
            float ground = Game.player.position.Y;
            Frames(1, Keys.W);
            // W is already held when counting starts; holding it from takeoff until the orb is
            // back at ground height must add exactly one jump.
            Assert.Equal(1, FramesUntil(() => Game.player.position.Y >= ground - 1, Keys.W));

            Stopwatch time = Stopwatch.StartNew();
            // Holding both keys for just over a second must start exactly two jumps.
            Assert.Equal(2, FramesUntil(() => time.ElapsedMilliseconds > 1000, Keys.D, Keys.W));
        }

        [Fact]
        public void FallingBelow600KillsAndSpaceThenRestarts() {
            Load(91, "columnSmall 0");
            Player first = Game.player;
            Frames(1, Keys.Space);
            // Space on a live orb keeps the same Player object.
            Assert.Same(first, Game.player);
            // Ninety frames of rolling right carry the orb off the lone column.
            Frames(90, Keys.D);
            Assert.True(first.position.Y > 600);
            Assert.True(IsDead());
            // The respawned orb is back at the first column's starting X.
            Assert.Equal(70, Game.player.position.X, 1);
        }

        [Fact]
        public void EnterRebuildsTheLevelWithItsSouls() {
            Load(92, "columnSmall 0", "soul 117.5");
            // The soul is placed where the orb rests, so the settling frames in Load already
            // collect it.
            Assert.Equal(1, Game.player.soulCount);
            Frames(1, Keys.Enter);
            // One frame after Enter the count reads 0; once the orb settles again, the rebuilt
            // soul is collected anew.
            Assert.Equal(0, Game.player.soulCount);
            Frames(60);
            Assert.Equal(1, Game.player.soulCount);
        }

        [Fact]
        public void SpikeBedKills() {
            Load(93, "spikeBed 0");
            // The orb is still above the fall limit of 600, so the death comes from the spike bed.
            Assert.True(Game.player.position.Y < 600);
            Assert.True(IsDead());
        }

        [Fact]
        public void FallingSpikeHangsUntilTheOrbIsNearThenFalls() {
            Load(94, "columnLarge 0", "columnLarge 198", "spike 450");
            Spike spike = Game.spikeManager.spikes[0];
            // Body positions use the physics scale, unlike the player's position used elsewhere in
            // these tests.
            Assert.Equal(1.3f, spike.body.Position.Y, 3);
            // The orb rolls right until it comes near enough for the spike's body to be enabled.
            FramesUntil(() => spike.body.Enabled, Keys.D);
            Frames(60);
            Assert.True(spike.hasAlreadyHitTheFloor);
            Assert.True(spike.body.Position.Y > 3.5f);
            // After the spike has landed, half a second more of rolling must leave the orb alive.
            Frames(30, Keys.D);
            Assert.False(IsDead());

            // Here the spike starts at 400 on the orb's own column; after the settling frames it
            // has not reached the floor and the orb is dead.
            Load(95, "columnLarge 0", "spike 400");
            Assert.False(Game.spikeManager.spikes[0].hasAlreadyHitTheFloor);
            Assert.True(IsDead());
        }

        [Fact]
        public void MortarInRangeFiresBothWaysEvery3SecondsAndAFireballKills() {
            // Timing starts before loading, so the first volley must fall 3 to 3.6 seconds into
            // the level.
            Stopwatch time = Stopwatch.StartNew();
            // The second mortar sits on a column far to the right, so only the near mortar's pair
            // of fireballs is expected.
            Load(96, "columnLarge 0", "columnLarge 198", "mortar 200", "columnLarge 1000", "mortar 200");
            FramesUntil(() => Game.fireballManager.fireballs.Count > 0);
            Assert.InRange(time.ElapsedMilliseconds, 3000, 3600);
            Assert.Equal(2, Game.fireballManager.fireballs.Count);
            Fireball left = Game.fireballManager.fireballs[0], right = Game.fireballManager.fireballs[1];
            float x = left.position.X;
            Frames(1);
            Assert.Equal(-5, left.direction.X);
            Assert.Equal(5, right.direction.X);
            // Each frame moves a fireball by a whole number of 5-unit steps along X.
            Assert.Equal(0, (x - left.position.X) % 5);
            Assert.True(left.position.X < x);
            // The test waits until the leftward fireball is removed, and expects this to happen
            // within 50 of the orb.
            FramesUntil(() => !Game.fireballManager.fireballs.Contains(left));
            Assert.True(Vector2.Distance(left.position, Game.player.position) <= 50);
            Assert.True(IsDead());
        }

        [Fact]
        public void TouchingASoulCollectsItOnce() {
            Load(97, "columnLarge 0", "soul 157.5", "columnLarge 400", "soul 157.5");
            Frames(60);
            // Both souls are at the same height, but only the first is near the orb; resting
            // against it for 120 frames still counts it once.
            Assert.Equal(1, Game.player.soulCount);
        }

        [Fact]
        public void BridgePlankHoldsTheOrb() {
            Load(98, "spikeBed 0", "bridge 120");
            Frames(30);
            Assert.Equal(570 - 120 - 5 - 32, Game.player.position.Y, 1);
            Assert.False(IsDead());
        }

        [Fact]
        public void SignOpensTheNextLevelAndAfterTheLastLevelZero() {
            Load(0);
            // Moving the orb onto the sign changes the level on the next frame.
            Game.player.myBody.Position = Game.signManager.signs[0].body.Position;
            Frames(1);
            Assert.Equal(1, Game.currentLevel);
            Game.player.myBody.Position = Game.signManager.signs[0].body.Position;
            Frames(1);
            // The test expects level 1's sign to lead past the last level file, so that
            // RestartLevel falls back to level 0.
            Assert.Equal(0, Game.currentLevel);
        }
    }
}
