/*
 * Builds the objects of a side-scrolling level on a Farseer physics world: static terrain columns
 * and spike beds, the player, collectible souls, swinging bridge planks, falling spikes,
 * fireball-shooting mortars and level-exit signs. All shared state goes through Tools.it.Game,
 * which supplies the world, textures, input, the player, particle effects and drawing. Farseer
 * bodies use units 100 times smaller than pixels. Positions are therefore divided by 100 going
 * into physics and multiplied by 100 for drawing and distance checks. Hazards end the game by
 * calling Player.Kill, which acts only once. The manager classes hold lists of objects and loop
 * over them in Update(player) and/or Draw.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using IndieCity;
using Microsoft.Xna.Framework.Content;
using ProjectMercury;
using ProjectMercury.Emitters;
using ProjectMercury.Renderers;
using System.Diagnostics;
using IndieCity.UI;
using FarseerPhysics;
using FarseerPhysics.Dynamics;

namespace Tools {
    /// <summary>
    /// Selects which subclass GetTerrainByType builds.
    /// </summary>
    enum TerrainType {
        columnSmall,
        columnMedium,
        columnLarge,
        columnTall,
        columnExtraTall,
        spikeBed
    }

    /// <summary>
    /// Stored on each Terrain by Init; SpikeBed passes damage and every column passes solid.
    /// </summary>
    enum CollisionType {
        solid,
        damage
    }

    /// <summary>
    /// Base for ground pieces. Subclass constructors call Init, and the static Farseer rectangle it
    /// creates is both the collider and the point the sprite is drawn at.
    /// </summary>
    class Terrain {
        protected Texture2D texture;
        protected TerrainType terrainType;
        protected CollisionType collisionType;
        /// <summary>
        /// Collider in pixels: X and Y are the box center, Z is the width and W is the height.
        /// </summary>
        public Vector4 collisionBox;
        protected Vector2 position;
        protected Vector2 origin;
        public Body body;

        public Terrain() {

        }

        /// <summary>
        /// Example with a 100×200 texture, widthOffset -20, heightOffset -29, xPosition 500 and a
        /// screen height of 600. This gives origin (50,100), position (500,500) and collisionBox
        /// (540,500,80,171). The static body is 0.8 by 1.71 physics units at (5.4,5.0). The
        /// shortened box keeps the same center Y, so 14.5 pixels are trimmed from both top and
        /// bottom.
        /// </summary>
        protected void Init(TerrainType terrainType, CollisionType collisionType, string textureFilename, float xPosition, float widthOffset, float heightOffset) {
            texture = Tools.it.Game.GetTexture(textureFilename);
            this.terrainType = terrainType;
            this.collisionType = collisionType;
            // Integer division, so an odd texture size rounds the origin down by half a pixel.
            this.origin = new Vector2(texture.Width / 2, texture.Height / 2);
            position = new Vector2(xPosition, Tools.it.Game.ScreenHeight - texture.Height / 2); //its gotta be -h/2 because of the origin of the texture!!
            collisionBox = new Vector4(xPosition, position.Y, texture.Width + widthOffset, texture.Height + heightOffset);
            // Moves X from the left edge given by xPosition to the box center, because
            // CreateRectangle centers the shape on the body position; the piece therefore extends
            // rightward from xPosition.
            collisionBox.X += collisionBox.Z / 2;

            // Every pixel value is divided by 100 to get physics units; density 5 is given, but
            // the body is made static next, so it never moves.
            body = FarseerPhysics.Factories.BodyFactory.CreateRectangle(Tools.it.Game.world, collisionBox.Z / 100, collisionBox.W / 100, 5, (new Vector2(collisionBox.X, collisionBox.Y)) / 100);

            body.BodyType = FarseerPhysics.Dynamics.BodyType.Static;
        }

        /// <summary>
        /// An enum value outside the listed cases yields a ColumnSmall at x 0, ignoring xPosition.
        /// </summary>
        public static Terrain GetTerrainByType(TerrainType type, float xPosition) {
            switch (type) {
                case TerrainType.columnSmall:
                    return new ColumnSmall(xPosition);
                case TerrainType.spikeBed:
                    return new SpikeBed(xPosition);
                case TerrainType.columnMedium:
                    return new ColumnMedium(xPosition);
                case TerrainType.columnLarge:
                    return new ColumnLarge(xPosition);
                case TerrainType.columnTall:
                    return new ColumnTall(xPosition);
                case TerrainType.columnExtraTall:
                    return new ColumnExtraTall(xPosition);
                default:
                    return new ColumnSmall(0);
            }
        }

        public virtual void Update() {

        }

        public virtual void Draw() {
            // Draws at the body position scaled back to pixels, not at position, so the sprite is
            // centered on the collider.
            Tools.it.Game.DrawTexture(texture, body.Position * 100, Color.White, origin, 0, 1);
        }
    }

    class ColumnSmall:Terrain {

        public ColumnSmall(float xPosition) {
            // Collider is 20 pixels narrower and 29 shorter than the texture.
            Init(TerrainType.columnSmall, CollisionType.solid, "Terrain/ColumnSmall", xPosition, -20, -29);
        }
    }

    /// <summary>
    /// A dynamic circle body pushed by forces, drawn as layered body, rim, eyes and light sprites
    /// with a trailing rain cloud. Update must run before Draw, since it refreshes position from
    /// the body and computes eyePosition.
    /// </summary>
    class Player {
        /// <summary>
        /// Field initializers fetch textures, so Tools.it.Game must be able to serve them before
        /// any Player is built.
        /// </summary>
        private Texture2D body = Tools.it.Game.GetTexture("Player/body");
        private Texture2D eyes = Tools.it.Game.GetTexture("Player/eyes");
        private Texture2D rim = Tools.it.Game.GetTexture("Player/rim");
        private Texture2D light = Tools.it.Game.GetTexture("Player/light");
        private Texture2D dark = Tools.it.Game.GetTexture("Player/dark");
        private Texture2D cloud = Tools.it.Game.GetTexture("Player/cloud");

        private Color color = Color.White;

        public Vector2 position;
        private Vector2 focusDistance = new Vector2(0, 0);
        private Vector2 eyePosition;
        private Vector2 origin;
        private Vector2 lightOrigin;
        /// <summary>
        /// Applied negated, so the jump force points up the screen (negative Y).
        /// </summary>
        private Vector2 jumpForceVector = new Vector2(0, 100);
        private Vector2 forceVector = Vector2.Zero;
        private Rectangle boundingBox;
        private float focusRotation;
        private float bodyRotation;
        private float rimRotation;
        private float speed;
        public Body myBody;
        private Stopwatch jumpCooldown = new Stopwatch();
        private Stopwatch lightningCooldown = new Stopwatch();
        private int lightningTime = 5000;
        private Random rand = new Random();
        private Color lightColor = new Color(200, 200, 200, 200);
        /// <summary>
        /// Pixels the eyes are lifted after a jump: set to 10 on jump, decayed every update, reset
        /// to 0 on any contact.
        /// </summary>
        private float eyeOffset;
        private bool isJumping;
        private Stopwatch deathTimer = new Stopwatch();
        private int deathCooldown = 4000;
        private bool isAlive = true;
        private Vector2 startPosition;
        private Vector2 cloudPosition;
        private Vector2 cloudOrigin;

        public int soulCount = 0;

        public Player(Vector2 position, float speed) {
            // The argument is in physics units; it is scaled to pixels and lifted 300 pixels so
            // the player drops onto the spot.
            this.position = position * 100;
            this.position.Y -= 300;
            this.speed = speed;
            forceVector = new Vector2(speed, 0);
            boundingBox = new Rectangle((int)position.X, (int)position.Y, body.Width, body.Height);
            origin = new Vector2(body.Width / 2, body.Height / 2);
            lightOrigin = new Vector2(light.Width / 2, light.Height / 2);

            // Radius is half the body texture width in physics units; density 0.5.
            myBody = FarseerPhysics.Factories.BodyFactory.CreateCircle(Tools.it.Game.world, origin.X / 100, 0.5f, this.position / 100);

            myBody.BodyType = FarseerPhysics.Dynamics.BodyType.Dynamic;
            myBody.Restitution = 0.2f;
            myBody.LinearDamping = 2.8f;

            myBody.OnCollision += myBody_OnCollision;
            // Starting the cooldown here allows the first jump 650 ms after construction.
            jumpCooldown.Restart();
            cloudPosition = this.position;
            cloudOrigin = new Vector2(cloud.Width / 2, cloud.Height / 2);
            startPosition = this.position;
        }

        /// <summary>
        /// Fires for every contact, whatever the other body is, and clears isJumping so the next
        /// jump can happen; returning true lets the contact resolve normally.
        /// </summary>
        private bool myBody_OnCollision(Fixture fixtureA, Fixture fixtureB, FarseerPhysics.Dynamics.Contacts.Contact contact) {
            isJumping = false;
            eyeOffset = 0;
            return true;
        }

        /// <summary>
        /// UpdateCloud runs first, so the cloud chases the position from the previous update before
        /// position is refreshed from the body.
        /// </summary>
        public void Update() {
            UpdateCloud();
            // Exponential decay: an offset of 10 becomes about 9.62 after one update and about
            // 3.75 after 25.
            eyeOffset /= 1.04f;
            position = myBody.Position * 100;
            if (isAlive) {
                if (!Tools.it.Game.isUsingJoystick) {
                    if (Tools.it.Game.input.IsKeyPressed(Keys.D)) {
                        myBody.ApplyForce(forceVector);
                    }
                    if (Tools.it.Game.input.IsKeyPressed(Keys.A)) {
                        myBody.ApplyForce(-forceVector);
                    }

                    if (Tools.it.Game.input.IsKeyPressed(Keys.W) || Tools.it.Game.input.IsKeyPressed(Keys.Space)) {
                        // A jump needs both no jump in progress and 650 ms since the last one; a
                        // contact just after takeoff clears isJumping, but the cooldown still
                        // blocks a second jump.
                        if (!isJumping && jumpCooldown.ElapsedMilliseconds >= 650) {
                            jumpCooldown.Restart();
                            myBody.ApplyForce(-jumpForceVector);
                            eyeOffset = 10;
                            isJumping = true;
                        }
                    }
                } else {
                    float x, y;
                    Tools.it.Game.input.GetLeftStickPosition(PlayerIndex.One, out x, out y);
                    // Stick x scales the push, so half deflection gives half the force; no dead
                    // zone is applied here.
                    myBody.ApplyForce(forceVector * x);

                    if (Tools.it.Game.input.IsButtonHeld(Buttons.A, PlayerIndex.One) && !isJumping && jumpCooldown.ElapsedMilliseconds >= 650) {
                        jumpCooldown.Restart();
                        myBody.ApplyForce(-jumpForceVector);
                        eyeOffset = 10;
                        isJumping = true;
                    }
                }

                // Enter restarts the level even while alive.
                if (Tools.it.Game.input.IsKeyPressed(Keys.Enter)) {
                    Tools.it.Game.RestartLevel();
                }
            } else {
                // Once dead, only these restart keys and buttons do anything.
                if (Tools.it.Game.input.IsKeyPressed(Keys.Enter) || Tools.it.Game.input.IsKeyPressed(Keys.Space) || Tools.it.Game.input.IsButtonPressed(Buttons.B, PlayerIndex.One) || Tools.it.Game.input.IsButtonPressed(Buttons.A, PlayerIndex.One)) {
                    Tools.it.Game.RestartLevel();
                }
            }

            // Falling below y 600 pixels counts as death; Kill ignores repeat calls, so this can
            // fire every update.
            if (position.Y > 600) {
                Kill();
            }

            Tools.it.Game.CameraPosition = position;
            // The body sprite spins 0.1 radians each update regardless of motion, while the rim
            // follows the physics rotation.
            bodyRotation += 0.1f;
            UpdateFocus();

            boundingBox.X = (int)position.X;
            boundingBox.Y = (int)position.Y;
        }

        public void Draw() {
            // The dead sprite uses the light's origin, rotation and scale, taking its place; the
            // cloud is drawn in both states.
            if (isAlive) {
                Tools.it.Game.DrawTexture(body, position, color, origin, bodyRotation, 1.0f);
                Tools.it.Game.DrawTexture(rim, position, color, origin, myBody.Rotation, 1.0f);
                Tools.it.Game.DrawTexture(eyes, eyePosition, color, origin, 0, 1.0f);
                Tools.it.Game.DrawTexture(light, position, lightColor, lightOrigin, focusRotation, 1.4f);
            } else {
                Tools.it.Game.DrawTexture(dark, position, lightColor, lightOrigin, focusRotation, 1.4f);
            }
            Tools.it.Game.DrawTexture(cloud, cloudPosition, Color.White, cloudOrigin, 0, 1);
        }

        /// <summary>
        /// Shifts position directly and turns rimRotation by speed degrees; a direction of zero
        /// turns it backward like a negative one.
        /// </summary>
        private void Move(float direction) {
            position.X += direction;

            if (direction > 0) {
                rimRotation += MathHelper.ToRadians(speed);
            }
            else {
                rimRotation -= MathHelper.ToRadians(speed);
            }
        }

        private void UpdateFocus() {
            float x, y;
            Tools.it.Game.input.GetLeftStickPosition(PlayerIndex.One, out x, out y);

            if (!Tools.it.Game.isUsingJoystick) {
                // Player minus mouse, so the vector points from the target back to the player.
                focusDistance.X = position.X - Tools.it.Game.MousePositionInWorld.X;
                focusDistance.Y = position.Y - Tools.it.Game.MousePositionInWorld.Y;
            }
            else {
                // Each axis changes only beyond a 0.1 dead zone, so a released stick keeps the
                // last aim. The algebra reduces to focusDistance = (-x, y): x is negated to match
                // the player-minus-target form, while y keeps its sign because stick up is
                // positive but screen up is negative Y.
                if (Math.Abs(x) >= 0.1f) {
                    focusDistance.X = position.X - (position.X + x);
                }

                if (Math.Abs(y) >= 0.1f) {
                    focusDistance.Y = position.Y - (position.Y - y);
                }
            }

            focusRotation = (float)Math.Atan2(focusDistance.Y, focusDistance.X);

            // Atan2 of player-minus-target points away from the target, and subtracting 180
            // degrees turns it toward the target. With the mouse straight to the right,
            // focusDistance is (-d, 0), atan2 gives π, and the result is 0.
            focusRotation -= MathHelper.ToRadians(180);

            // The eyes rest 4.5 pixels right of center before rotation.
            Vector2 localEyePosition = new Vector2(position.X + 4.5f, position.Y);

            // Rotates that offset about position. With a zero Y offset this is position +
            // 4.5·(cos, sin), so rotation 0 puts the eyes 4.5 pixels right and -π/2 puts them 4.5
            // pixels up.
            eyePosition.X = (float)((position.X) + (localEyePosition.X - position.X) * Math.Cos(focusRotation) - (localEyePosition.Y - position.Y) * Math.Sin(focusRotation));
            eyePosition.Y = (float)((position.Y) + (localEyePosition.X - position.X) * Math.Sin(focusRotation) + (localEyePosition.Y - position.Y) * Math.Cos(focusRotation));
            // Applied after rotation, so the jump lift is always straight up.
            eyePosition.Y -= eyeOffset;
        }

        private void UpdateCloud() {
            // Closes one eighth of the horizontal gap per update: a player 80 pixels ahead pulls
            // the cloud 10 pixels.
            cloudPosition.X += (position.X - cloudPosition.X)/ 8;
            // Targets 240 pixels above the player but closes only 1/26 of the vertical gap, so the
            // cloud lags more vertically.
            cloudPosition.Y += ((position.Y - 240) - cloudPosition.Y) / 26;
            // Rain is requested on every update, alive or dead.
            Tools.it.Game.TriggerParticleEffect(cloudPosition, Tools.it.Particles.rain);
        }

        /// <summary>
        /// Guarded by isAlive, so the fall check, spikes, spike beds and fireballs can all call it
        /// freely; only the first call emits death particles and resets the body's motion.
        /// </summary>
        public void Kill() {
            if (isAlive) {
                isAlive = false;
                Tools.it.Game.TriggerParticleEffect(position, Tools.it.Particles.death);
                deathTimer.Restart();
                myBody.ResetDynamics();
            }
        }

        private void UpdateLightning() {

        }
    }

    /// <summary>
    /// Terrain that kills the player on contact and puffs fog on a timer; its collider is 95 pixels
    /// narrower and 255 shorter than the texture.
    /// </summary>
    class SpikeBed : Terrain {
        public SpikeBed(float xPosition) {
            Init(TerrainType.spikeBed, CollisionType.damage, "Terrain/SpikeBed", xPosition, -95, -255);
            // cloudCooldownTimer is declared further down, but field initializers run before the
            // constructor body, so it already exists here.
            cloudCooldownTimer.Restart();
            body.OnCollision += body_OnCollision;
        }

        /// <summary>
        /// Checks only fixtureB against the player's body; returning true keeps the contact, so the
        /// player also lands on the bed.
        /// </summary>
        private bool body_OnCollision(Fixture fixtureA, Fixture fixtureB, FarseerPhysics.Dynamics.Contacts.Contact contact) {
            if (fixtureB.Body.Equals(Tools.it.Game.player.myBody)) {
                Tools.it.Game.player.Kill();
            }
            return true;
        }

        int cloudCooldown = 450;
        Stopwatch cloudCooldownTimer = new Stopwatch();

        public override void Update() {
            // Every 450 ms emits fog 40 pixels up and left of the position set in Init rather than
            // the body position.
            if (cloudCooldownTimer.ElapsedMilliseconds >= cloudCooldown) {
                Tools.it.Game.TriggerParticleEffect(position - new Vector2(40, 40), Tools.it.Particles.fog);
                cloudCooldownTimer.Restart();
            }
            base.Update();
        }
    }
    /// <summary>
    /// Collectible with no physics body; SoulManager checks its pixel position against the player.
    /// </summary>
    class Soul {
        public Vector2 position;

        public Soul(Vector2 position, float heightOffset) {
            this.position = position;
            // Converts physics units to pixels before raising the soul by heightOffset pixels.
            this.position *= 100;
            this.position.Y -= heightOffset;
        }

        public void Trigger() {
            Tools.it.Game.TriggerParticleEffect(position, Tools.it.Particles.soul);
        }

        public void Grabbed() {
            Tools.it.Game.TriggerParticleEffect(position, Tools.it.Particles.soulGrab);
        }
    }

    class SoulManager {
        List<Soul> souls = new List<Soul>();
        public void Update(Player player) {
            // Each soul emits its idle effect every update. A soul within 60 pixels of the player
            // is grabbed, counted and removed, and i steps back so the soul shifted into slot i is
            // not skipped.
            for (int i = 0; i < souls.Count; i++) {
                souls[i].Trigger();
                if (Vector2.Distance(player.position, souls[i].position) <= 60) {
                    souls[i].Grabbed();
                    player.soulCount++;
                    souls.RemoveAt(i);
                    i--;
                }
            }
        }

        public void AddSoul(Vector2 position, float heightOffset) {
            souls.Add(new Soul(position, heightOffset));
        }

        /// <summary>
        /// The terrain position is scaled by 100 in Soul like any other physics-unit position.
        /// </summary>
        public void AddSoul(float heightOffset) {
            souls.Add(new Soul(Tools.it.Game.GetLastTerrainPosition(), heightOffset));
        }
    }

    /// <summary>
    /// A swinging plank: a dynamic box hinged to an anchor body, drawn by stretching a one-pixel
    /// texture.
    /// </summary>
    class Bridge {
        public Body body;
        /// <summary>
        /// Static, so the texture is fetched once when Bridge is first used; scale and origin are
        /// static too and each constructor rewrites them with the same values.
        /// </summary>
        public static Texture2D bridgeStep = Tools.it.Game.GetTexture("pixel");
        public static Vector2 scale, origin;
        public Bridge(Vector2 point1, Body anchor, float heightOffset) {
            body = new FarseerPhysics.Dynamics.Body(Tools.it.Game.world);
            body.BodyType = BodyType.Dynamic;
            // point1 is in physics units; heightOffset is in pixels, hence the divide by 100.
            body.Position = point1 - new Vector2(0, heightOffset / 100);
            body.AngularDamping = 0.4f;
            // Density 6. SetAsBox takes half extents, so the plank is 3 by 0.1 physics units, that
            // is 300 by 10 pixels, matching scale.
            FarseerPhysics.Collision.Shapes.PolygonShape bodyShape = new FarseerPhysics.Collision.Shapes.PolygonShape(6.0f);
            bodyShape.SetAsBox(1.5f, 0.05f);
            scale = new Vector2(300, 10);
            // Center of a one-pixel texture, so the stretched plank is drawn around the body
            // position.
            origin = new Vector2(.5f, .5f);
            body.CreateFixture(bodyShape);

            // The anchor argument is in the plank's local frame, so zero pins the plank's center
            // to the anchor body and the plank pivots about its middle.
            FarseerPhysics.Dynamics.Joints.RevoluteJoint joint = FarseerPhysics.Factories.JointFactory.CreateRevoluteJoint(anchor, body, Vector2.Zero);
            // Limits the tilt to 0.45378563 radians either way.
            joint.LowerLimit = -0.45378563f;
            joint.UpperLimit = 0.45378563f;
            joint.LimitEnabled = true;

            Tools.it.Game.world.AddJoint(joint);
        }

        public void Draw() {
            Tools.it.Game.DrawTexture(bridgeStep, body.Position * 100, Color.White, origin, scale, body.Rotation);
        }
    }

    /// <summary>
    /// Owns the planks; each added point is also printed to the console.
    /// </summary>
    class BridgeManager {
        public List<Bridge> bridges = new List<Bridge>();
        public void AddBridgePoint(Vector2 point, Body anchor, float heightOffset) {
            Console.WriteLine(point);
            bridges.Add(new Bridge(point, anchor, heightOffset));
        }

        public void Draw() {
            for (int i = 0; i < bridges.Count; i++) {
                bridges[i].Draw();
            }
        }
    }

    /// <summary>
    /// A falling hazard shaped from its texture outline. It hangs disabled until the player comes
    /// within releaseDistance horizontally. It kills on first contact with the player and is no
    /// longer lethal after first touching anything else.
    /// </summary>
    class Spike {
        public Body body;
        public float releaseDistance;

        public static Texture2D texture;
        /// <summary>
        /// Convex pieces shared by every spike; LoadSpike must fill this and texture before a Spike
        /// is constructed.
        /// </summary>
        public static List<FarseerPhysics.Common.Vertices> polygonList;
        public static Vector2 origin;

        public Vector2 normal;
        public FarseerPhysics.Common.FixedArray2<Vector2> contactPoints;
        public bool hasAlreadyHitTheFloor;

        public Spike(Vector2 position, float heightOffset) {
            // position is in physics units; heightOffset is in pixels.
            position.Y -= heightOffset / 100;

            body = FarseerPhysics.Factories.BodyFactory.CreateBody(Tools.it.Game.world, position);
            FarseerPhysics.Factories.FixtureFactory.AttachCompoundPolygon(polygonList, 1, body);

            body.BodyType = BodyType.Dynamic;
            // Set after the fixtures are attached, so it replaces the mass that density 1 would
            // give.
            body.Mass = 1;
            // A disabled body takes no part in simulation or collision, so the spike stays in
            // place until Release.
            body.Enabled = false;

            // In pixels: a spike raised 300 pixels falls once the player is within 100 pixels
            // horizontally.
            releaseDistance = heightOffset / 3;
            origin = new Vector2(texture.Width / 2, texture.Height / 2);
            // The zero origin wins: the polygon vertices start at the texture's top-left pixel, so
            // drawing from the top-left keeps the sprite on the collider.
            origin = Vector2.Zero;

            body.OnCollision += body_OnCollision;
        }

        private bool body_OnCollision(Fixture fixtureA, Fixture fixtureB, FarseerPhysics.Dynamics.Contacts.Contact contact) {
            // Only the first non-player contact sets the flag, so a falling spike can kill until
            // it lands, then emits plume particles at each world contact point (scaled to pixels).
            if (!hasAlreadyHitTheFloor) {
                if (fixtureB.Body.Equals(Tools.it.Game.player.myBody)) {
                    Tools.it.Game.player.Kill();
                }
                else {
                    hasAlreadyHitTheFloor = true;
                    contact.GetWorldManifold(ref normal, ref contactPoints);
                
                    for (int i = 0; i < contact.Manifold.PointCount; i++) {
                        Tools.it.Game.TriggerParticleEffect(contactPoints[i]*100, Tools.it.Particles.plume);
                    }
                }
            }
            return true;
        }

        public bool CanRelease(Player player) {
            // Horizontal distance in pixels only; height plays no part.
            if (Math.Abs(body.Position.X * 100 - player.position.X) <= releaseDistance) {
                return true;
            }
            return false;
        }

        public void Release() {
            body.Enabled = true;
        }

        public void Draw() {
            Tools.it.Game.DrawTexture(texture, body.Position * 100, Color.White, origin, body.Rotation, 1);
        }

        /// <summary>
        /// Traces the texture's opaque outline into a polygon in pixel coordinates and scales it by
        /// 0.01 into physics units. It then splits the polygon into convex pieces, because Farseer
        /// polygon fixtures must be convex. Each call overwrites the shared statics.
        /// </summary>
        public static void LoadSpike() {
            texture = Tools.it.Game.GetTexture("Objects/metalDiamond");
            uint[] data = new uint[texture.Width * texture.Height];
            texture.GetData(data);
            FarseerPhysics.Common.Vertices vertices = FarseerPhysics.Common.PolygonTools.CreatePolygon(data, texture.Width, false);
            Vector2 scale = new Vector2(0.01f);
            vertices.Scale(ref scale);
            polygonList = FarseerPhysics.Common.Decomposition.BayazitDecomposer.ConvexPartition(vertices);
        }
    }

    class SpikeManager {
        public List<Spike> spikes = new List<Spike>();

        public void AddSpike(Vector2 position, float heightOffset) {
            // Reloads the shared texture and polygons before every spike, since the constructor
            // reads both.
            Spike.LoadSpike();
            spikes.Add(new Spike(position, heightOffset));
        }

        public void Update(Player player) {
            for (int i = 0; i < spikes.Count; i++) {
                // Release only enables the body, so repeating it on a released spike changes
                // nothing.
                if (spikes[i].CanRelease(player)) {
                    spikes[i].Release();
                }
            }
        }

        public void Draw() {
            for (int i = 0; i < spikes.Count; i++) {
                spikes[i].Draw();
            }
        }
    }

    /// <summary>
    /// A turret whose dynamic body, with mass 22 and linear damping 20, resists being pushed. It
    /// fires a pair of fireballs left and right every 3000 ms while the player is within 600 pixels
    /// horizontally.
    /// </summary>
    class Mortar {
        public Body body;
        public float releaseDistance;

        public static Texture2D texture;
        public static List<FarseerPhysics.Common.Vertices> polygonList;
        public static Vector2 origin;

        public Vector2 normal;
        public FarseerPhysics.Common.FixedArray2<Vector2> contactPoints;
        public bool hasAlreadyHitTheFloor = true;

        public Stopwatch timer = new Stopwatch();
        public int cooldown = 3000;
        public Mortar(Vector2 position, float heightOffset) {
            // The centered origin only shifts the spawn point left by half the texture width; the
            // origin is then set to zero for drawing, matching the polygon's top-left-based
            // vertices.
            origin = new Vector2(texture.Width / 2, texture.Height / 2);
            
            position.X -= origin.X / 100;
            position.Y -= heightOffset / 100;

            body = FarseerPhysics.Factories.BodyFactory.CreateBody(Tools.it.Game.world, position);
            FarseerPhysics.Factories.FixtureFactory.AttachCompoundPolygon(polygonList, 1, body);

            body.BodyType = BodyType.Dynamic;
            body.Mass = 22;
            body.LinearDamping = 20;

            releaseDistance = 600;
            origin = new Vector2(0);

            body.OnCollision += body_OnCollision;
            // Starting the timer here delays the first shot by the full cooldown.
            timer.Restart();
        }

        private bool body_OnCollision(Fixture fixtureA, Fixture fixtureB, FarseerPhysics.Dynamics.Contacts.Contact contact) {
            return true;
        }

        public bool CanShoot(Player player) {
            // Both must hold: horizontal distance within 600 pixels and 3000 ms since the last
            // shot.
            if (Math.Abs(body.Position.X * 100 - player.position.X) <= releaseDistance && timer.ElapsedMilliseconds >= cooldown) {
                return true;
            }
            return false;
        }

        public void Shoot() {
            timer.Restart();
            // Offsets are pixels divided by 100 and added to the body position, which is the
            // texture's top-left corner, and Fireball scales the sum back by 100. Both start 27
            // pixels down: the left one at x+0 moving -5 pixels per update, the right one at x+60
            // moving +5.
            Tools.it.Game.fireballManager.AddFireball(body.Position + new Vector2(0, 27)/100, new Vector2(-5, 0));
            Tools.it.Game.fireballManager.AddFireball(body.Position + new Vector2(60, 27) / 100, new Vector2(5, 0));
        }

        public void Draw() {
            Tools.it.Game.DrawTexture(texture, body.Position * 100, Color.White, origin, body.Rotation, 1);
        }

        /// <summary>
        /// Same outline tracing and convex split as LoadSpike, for the mortar texture.
        /// </summary>
        public static void Load() {
            texture = Tools.it.Game.GetTexture("Objects/mortar");
            uint[] data = new uint[texture.Width * texture.Height];
            texture.GetData(data);
            FarseerPhysics.Common.Vertices vertices = FarseerPhysics.Common.PolygonTools.CreatePolygon(data, texture.Width, false);
            Vector2 scale = new Vector2(0.01f);
            vertices.Scale(ref scale);
            polygonList = FarseerPhysics.Common.Decomposition.BayazitDecomposer.ConvexPartition(vertices);
        }
    }

    class MortarManager {
        public List<Mortar> mortars = new List<Mortar>();
        public void AddMortar(Vector2 position, float heightOffset) {
            // Reloads the shared statics before every mortar, since the constructor reads them.
            Mortar.Load();
            mortars.Add(new Mortar(position, heightOffset));
        }

        public void Update(Player player) {
            for (int i = 0; i < mortars.Count; i++) {
                if (mortars[i].CanShoot(player)) {
                    mortars[i].Shoot();
                }
            }
        }

        public void Draw() {
            for (int i = 0; i < mortars.Count; i++) {
                mortars[i].Draw();
            }
        }
    }

    /// <summary>
    /// A projectile with no physics body. It moves direction pixels per Update, so its speed
    /// follows the update rate.
    /// </summary>
    class Fireball {
        public Vector2 position, direction;
        public bool canDelete;
        public Stopwatch life = new Stopwatch();
        public int lifetime = 4500;
        public Fireball(Vector2 position, Vector2 direction) {
            this.direction = direction;
            // position arrives in physics units.
            this.position = position * 100;
            life.Restart();
        }

        public void Update() {
            position += direction;

            Tools.it.Game.TriggerParticleEffect(position, Tools.it.Particles.fireball);
            // Expires after 4500 ms; at 5 pixels per update and 60 updates a second it would cover
            // about 1350 pixels.
            if (life.ElapsedMilliseconds >= lifetime) {
                canDelete = true;
            }

            // Within 50 pixels it kills the player and removes itself.
            if (Vector2.Distance(Tools.it.Game.player.position, position) <= 50) {
                Tools.it.Game.player.Kill();
                canDelete = true;
            }
        }
    }

    class FireballManager {
        public List<Fireball> fireballs = new List<Fireball>();

        public void AddFireball(Vector2 position, Vector2 direction) {
            fireballs.Add(new Fireball(position, direction));
        }

        public void Update(Player player) {
            // Removal steps i back so the fireball shifted into slot i still updates this pass.
            for (int i = 0; i < fireballs.Count; i++) {
                fireballs[i].Update();
                if (fireballs[i].canDelete) {
                    fireballs.RemoveAt(i);
                    i--;
                }
            }
        }
    }

    class ColumnMedium : Terrain {
        public ColumnMedium(float xPosition) {
            Init(TerrainType.columnMedium, CollisionType.solid, "Terrain/ColumnMedium", xPosition, -20, -29);
        }
    }

    class ColumnLarge : Terrain {
        public ColumnLarge(float xPosition) {
            // Collider 22 pixels narrower and 29 shorter than the texture.
            Init(TerrainType.columnLarge, CollisionType.solid, "Terrain/ColumnLarge", xPosition, -22, -29);
        }
    }

    /// <summary>
    /// Level exit: coming within 60 pixels of it advances currentLevel and restarts the level.
    /// </summary>
    class Sign {
        /// <summary>
        /// Static initializer fetches the texture the first time Sign is used.
        /// </summary>
        public static Texture2D texture = Tools.it.Game.GetTexture("Objects/sign");
        public Body body;
        public static Vector2 origin;

        public Sign(Vector2 position, float heightOffset) {
            origin = new Vector2(texture.Width / 2, texture.Height / 2);

            // Moves the box center half a texture width left of the given physics-unit point,
            // since CreateRectangle centers the box there.
            position.X -= origin.X / 100;
            position.Y -= heightOffset / 100;

            // Divides by 100f so the fractional part of the size survives.
            body = FarseerPhysics.Factories.BodyFactory.CreateRectangle(Tools.it.Game.world, texture.Width / 100f, texture.Height / 100f, 1, position);
            
            body.BodyType = BodyType.Dynamic;
            body.Mass = 22;
            body.LinearDamping = 20;

            // The player passes through the sign; Tools.it.Game.player must exist before any sign
            // is made.
            body.IgnoreCollisionWith(Tools.it.Game.player.myBody);
        }
        
        public void Update() {
            // Proximity, not collision, triggers the exit, because collision with the player is
            // ignored.
            if (Vector2.Distance(Tools.it.Game.player.position, body.Position * 100) <= 60) {
                Tools.it.Game.currentLevel++;
                Tools.it.Game.RestartLevel();
            }
        }

        public void Draw() {
            Tools.it.Game.DrawTexture(texture, body.Position * 100, Color.White, origin, body.Rotation, 1);
        }
    }

    class SignManager {
        public List<Sign> signs = new List<Sign>();
        public void AddSign(Vector2 position, float heightOffset) {
            signs.Add(new Sign(position, heightOffset));
        }

        public void Update(Player player) {
            for (int i = 0; i < signs.Count; i++) {
                signs[i].Update();
            }
        }

        public void Draw() {
            for (int i = 0; i < signs.Count; i++) {
                signs[i].Draw();
            }
        }
    }

    class ColumnTall : Terrain {
        public ColumnTall(float xPosition) {
            // Collider 20 pixels narrower and 29 shorter than its texture, like ColumnSmall and
            // ColumnMedium.
            Init(TerrainType.columnTall, CollisionType.solid, "Terrain/TallColumn", xPosition, -20, -29);
        }
    }

    class ColumnExtraTall : Terrain {
        public ColumnExtraTall(float xPosition) {
            Init(TerrainType.columnExtraTall, CollisionType.solid, "Terrain/ExtraTallColumn", xPosition, -20, -29);
        }
    }
}
