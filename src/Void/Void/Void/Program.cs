/*
 * Runs the game until it exits, then disposes it.
 */
namespace Tools.it {
    static class Program {
        static void Main() {
            using (Game game = new Game()) {
                game.Run();
            }
        }
    }
}
