/*
 * Runs the game. Every piece of world state sits in static fields, so the player, terrain, the
 * object managers and the tests all reach it through Game. RestartLevel rebuilds all of it from a
 * level text file: it makes a fresh physics World and fresh managers, and creates the player on
 * the first terrain piece. Each Update polls input, steps physics, then updates the player,
 * terrain, managers and particle effects in that order. Draw renders the same objects through a
 * camera that scrolls only horizontally, then draws particles on top. GetTexture needs the
 * graphics device, so it works only once LoadContent has stored it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ProjectMercury;
using ProjectMercury.Emitters;
using ProjectMercury.Renderers;
using FarseerPhysics.Dynamics;

namespace Tools.it {
    class Game : Microsoft.Xna.Framework.Game {
        public const int ScreenWidth = 1280, ScreenHeight = 720;
        private const float playerSpeed = 1.5f;
        /// <summary>
        /// This gravity is shared by every World that RestartLevel creates; positive Y points down
        /// the screen.
        /// </summary>
        private static Vector2 gravity = new Vector2(0, 15);

        public static World world;
        public static Player player;
        public static Input input = new Input();
        public static bool isUsingJoystick;
        public static int currentLevel;
        public static List<Terrain> terrain;
        public static SoulManager soulManager;
        public static BridgeManager bridgeManager;
        public static SpikeManager spikeManager;
        public static MortarManager mortarManager;
        public static FireballManager fireballManager;
        public static SignManager signManager;
        public static Vector2 CameraPosition { get; set; }
        public static Vector2 MousePositionInWorld { get; private set; }

        private static GraphicsDevice device;
        private static SpriteBatch spriteBatch;
        /// <summary>
        /// Textures are cached by name, so each file is read from disk once per run.
        /// </summary>
        private static Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
        /// <summary>
        /// TriggerParticleEffect indexes this array by the Particles value, so the order of the
        /// entries here is tied to that enum's order.
        /// </summary>
        private static ParticleEffect[] effects;
        private SpriteBatchRenderer particleRenderer;

        public Game() {
            GraphicsDeviceManager graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = ScreenWidth;
            graphics.PreferredBackBufferHeight = ScreenHeight;
            IsMouseVisible = true;
            Window.Title = "Void";
        }

        protected override void LoadContent() {
            device = GraphicsDevice;
            spriteBatch = new SpriteBatch(device);
            particleRenderer = new SpriteBatchRenderer(device);
            // The effects are built here, after the device is stored, because each emitter loads
            // its texture through GetTexture.
            effects = new ParticleEffect[] {
                Effect(2, 0.8f, 0, 50, 3, new Vector2(0, 900), Color.LightSkyBlue),
                Effect(6, 2, 20, 40, 24, new Vector2(0, -10), Color.Gray * 0.3f),
                Effect(1, 0.6f, 30, 8, 6, Vector2.Zero, Color.Cyan),
                Effect(60, 1.2f, 250, 0, 6, new Vector2(0, 300), Color.White),
                Effect(20, 0.8f, 150, 10, 5, new Vector2(0, 400), Color.LightGray),
                Effect(40, 0.8f, 200, 0, 5, Vector2.Zero, Color.Cyan),
                Effect(2, 0.4f, 40, 6, 8, new Vector2(0, -60), Color.Orange)
            };
            // currentLevel starts at 0, so the first load is level 0 unless something set it
            // earlier.
            RestartLevel();
        }

        /// <summary>
        /// Wraps a single emitter built from these settings; every effect draws with the "pixel"
        /// texture.
        /// </summary>
        private static ParticleEffect Effect(int quantity, float term, float speed, float radius, float scale, Vector2 pull, Color colour) {
            return new ParticleEffect { new Emitter { releaseQuantity = quantity, term = term, releaseSpeed = speed, releaseRadius = radius, releaseScale = scale, gravity = pull, releaseColour = colour, particleTexture = GetTexture("pixel") } };
        }

        private static string ContentPath(string name) {
            return Path.Combine(AppContext.BaseDirectory, "Content", name);
        }

        public static Texture2D GetTexture(string name) {
            Texture2D texture;
            if (!textures.TryGetValue(name, out texture)) {
                // Reads Content/<name>.png directly from disk, so a missing file throws here on
                // the first request.
                texture = Texture2D.FromFile(device, ContentPath(name + ".png"));
                textures[name] = texture;
            }
            return texture;
        }

        public static Vector2 GetLastTerrainPosition() {
            // Throws if no terrain line has been read yet, so every object line must come after
            // some terrain line.
            return terrain[terrain.Count - 1].body.Position;
        }

        public static void RestartLevel() {
            // The file is named by the level number; for example, level 3 reads
            // Content/Levels/3.txt.
            string file = ContentPath("Levels/" + currentLevel + ".txt");
            if (!File.Exists(file)) {
                // A missing level file falls back to level 0 and resets currentLevel to match.
                currentLevel = 0;
                file = ContentPath("Levels/0.txt");
            }
            // A fresh World leaves every body of the previous level behind with the old world.
            world = new World(gravity);
            terrain = new List<Terrain>();
            soulManager = new SoulManager();
            bridgeManager = new BridgeManager();
            spikeManager = new SpikeManager();
            mortarManager = new MortarManager();
            fireballManager = new FireballManager();
            signManager = new SignManager();
            // Cleared so that the first terrain line below creates the new player.
            player = null;
            foreach (string line in File.ReadAllLines(file)) {
                // Each line is a keyword and one number separated by a single space, such as "soul
                // 117.5"; a blank line or a line without a second word throws on item[1].
                string[] item = line.Split(' ');
                // Invariant culture keeps the decimal point a dot, whatever the machine's locale.
                float number = float.Parse(item[1], CultureInfo.InvariantCulture);
                switch (item[0]) {
                    case "soul":
                        soulManager.AddSoul(number);
                        break;
                    case "spike":
                        // Objects are placed relative to the most recently added terrain piece, so
                        // line order in the file decides which column an object belongs to.
                        spikeManager.AddSpike(GetLastTerrainPosition(), number);
                        break;
                    case "mortar":
                        mortarManager.AddMortar(GetLastTerrainPosition(), number);
                        break;
                    case "sign":
                        signManager.AddSign(GetLastTerrainPosition(), number);
                        break;
                    case "bridge":
                        bridgeManager.AddBridgePoint(GetLastTerrainPosition(), terrain[terrain.Count - 1].body, number);
                        break;
                    default:
                        // Any other keyword must exactly match a TerrainType member, because
                        // Enum.Parse is case-sensitive here; for example, "columnSmall 0" adds a
                        // small column at 0.
                        terrain.Add(Terrain.GetTerrainByType((TerrainType)Enum.Parse(typeof(TerrainType), item[0]), number));
                        if (player == null) {
                            // Only the first terrain piece places the player; a level with no
                            // terrain leaves player null, and Update then throws.
                            player = new Player(GetLastTerrainPosition(), playerSpeed);
                        }
                        break;
                }
            }
        }

        public static void TriggerParticleEffect(Vector2 position, Particles particles) {
            effects[(int)particles].Trigger(position);
        }

        public static void DrawTexture(Texture2D texture, Vector2 position, Color color, Vector2 origin, float rotation, float scale) {
            // Applies a uniform scale; note that the two overloads take rotation and scale in
            // opposite orders.
            DrawTexture(texture, position, color, origin, new Vector2(scale), rotation);
        }

        public static void DrawTexture(Texture2D texture, Vector2 position, Color color, Vector2 origin, Vector2 scale, float rotation) {
            // Must be called from the objects' Draw methods, between spriteBatch.Begin and End, or
            // SpriteBatch throws.
            spriteBatch.Draw(texture, position, null, color, rotation, origin, scale, SpriteEffects.None, 0);
        }

        protected override void Update(GameTime gameTime) {
            float seconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            input.Update();
            // Only the first pad's connection sets this flag.
            isUsingJoystick = input.gamePads[0].IsConnected;
            MouseState mouse = Mouse.GetState();
            // Undoes the camera's horizontal shift to get world space; for example, with the
            // camera at X 1000, a mouse at X 640 maps to 1000. Y needs no change because the
            // camera never moves vertically.
            MousePositionInWorld = new Vector2(mouse.X + CameraPosition.X - ScreenWidth / 2, mouse.Y);

            // Physics advances first, so the player and the managers react to this frame's
            // positions and contacts.
            world.Step(seconds);
            player.Update();
            foreach (Terrain piece in terrain) {
                piece.Update();
            }
            soulManager.Update(player);
            spikeManager.Update(player);
            mortarManager.Update(player);
            fireballManager.Update(player);
            signManager.Update(player);
            foreach (ParticleEffect effect in effects) {
                effect.Update(seconds);
            }
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime) {
            GraphicsDevice.Clear(new Color(16, 16, 24));
            // Shifts the world so that CameraPosition.X lands at the screen's centre; for example,
            // camera X 1000 translates by 640 - 1000 = -360.
            Matrix camera = Matrix.CreateTranslation(ScreenWidth / 2 - CameraPosition.X, 0, 0);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, camera);
            foreach (Terrain piece in terrain) {
                piece.Draw();
            }
            // Draw order sets the layering: terrain at the back, the player over the other
            // sprites.
            bridgeManager.Draw();
            spikeManager.Draw();
            mortarManager.Draw();
            signManager.Draw();
            player.Draw();
            spriteBatch.End();
            // Particles are drawn after spriteBatch.End, each effect in its own pass with the same
            // camera matrix, so they appear on top of every sprite.
            foreach (ParticleEffect effect in effects) {
                particleRenderer.RenderEffect(effect, ref camera);
            }
            base.Draw(gameTime);
        }
    }
}
