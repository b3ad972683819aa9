using System;
using System.IO;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tools.it.Tests {
    public class GameTests {
        private static Game game;

        static GameTests() {
            game = new Game();
            game.RunOneFrame();
        }

        private static void Frames(int count, params Keys[] keys) {
            Game.input.readKeyboard = () => new KeyboardState(keys);
            for (int i = 0; i < count; i++) {
                game.RunOneFrame();
            }
        }

        private static void Load(int level, params string[] lines) {
            if (lines.Length > 0) {
                File.WriteAllLines(Path.Combine(AppContext.BaseDirectory, "Content", "Levels", level + ".txt"), lines);
            }
            Game.currentLevel = level;
            Game.RestartLevel();
            Frames(60);
        }

        // Space restarts the level only when the orb is dead; alive it jumps.
        private static bool IsDead() {
            Player before = Game.player;
            Frames(1, Keys.Space);
            return Game.player != before;
        }

        [Fact]
        public void StartsOnLevelZeroWithTheOrbAliveOnTheFirstColumn() {
            Load(0);
            Assert.IsType<ColumnSmall>(Game.terrain[0]);
            Assert.Single(Game.signManager.signs);
            Assert.Equal(70, Game.player.position.X, 1);
            Assert.Equal(534.5f - 32, Game.player.position.Y, 1);
            Assert.False(IsDead());
        }
    }
}
