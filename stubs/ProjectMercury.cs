// Stand-in for the Mercury particle engine (ProjectMercury); no registry here serves it. A plain
// particle engine under the names the game uses: an effect is a list of emitters, a trigger
// releases particles around a point, they move, fade over their life and die.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury.Emitters;

namespace ProjectMercury {
    public class ParticleEffect : List<Emitter> {
        public void Trigger(Vector2 position) {
            foreach (Emitter emitter in this) {
                emitter.Trigger(position);
            }
        }

        public void Update(float seconds) {
            foreach (Emitter emitter in this) {
                emitter.Update(seconds);
            }
        }
    }
}

namespace ProjectMercury.Emitters {
    public class Particle {
        public Vector2 position, velocity;
        public float age;
    }

    /// <summary>
    /// Particles here are never capped and only fall and fade; real Mercury emitters release from a
    /// fixed budget and change particles through attached modifiers.
    /// </summary>
    public class Emitter {
        private static Random random = new Random();

        public int releaseQuantity = 1;
        public float term = 1, releaseSpeed, releaseRadius, releaseScale = 4;
        public Vector2 gravity;
        public Color releaseColour = Color.White;
        public Texture2D particleTexture;
        public List<Particle> particles = new List<Particle>();

        public void Trigger(Vector2 position) {
            for (int i = 0; i < releaseQuantity; i++) {
                float angle = (float)(random.NextDouble() * MathHelper.TwoPi), distance = (float)random.NextDouble();
                Vector2 way = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
                particles.Add(new Particle { position = position + way * distance * releaseRadius, velocity = way * releaseSpeed * (1 - distance / 2) });
            }
        }

        public void Update(float seconds) {
            foreach (Particle particle in particles) {
                particle.age += seconds;
                particle.velocity += gravity * seconds;
                particle.position += particle.velocity * seconds;
            }
            particles.RemoveAll(particle => particle.age >= term);
        }
    }
}

namespace ProjectMercury.Renderers {
    public class SpriteBatchRenderer {
        private SpriteBatch spriteBatch;

        public SpriteBatchRenderer(GraphicsDevice graphicsDevice) {
            spriteBatch = new SpriteBatch(graphicsDevice);
        }

        public void RenderEffect(ParticleEffect effect, ref Matrix transform) {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, null, null, null, transform);
            foreach (Emitter emitter in effect) {
                Vector2 origin = new Vector2(emitter.particleTexture.Width, emitter.particleTexture.Height) / 2;
                foreach (Particle particle in emitter.particles) {
                    Color colour = emitter.releaseColour * (1 - particle.age / emitter.term);
                    spriteBatch.Draw(emitter.particleTexture, particle.position, null, colour, 0, origin, emitter.releaseScale / emitter.particleTexture.Width, SpriteEffects.None, 0);
                }
            }
            spriteBatch.End();
        }
    }
}
