/*
 * Names the particle effects that game objects pass to TriggerParticleEffect.
 */
namespace Tools.it {
    enum Particles {
        rain,
        fog,
        soul,
        death,
        plume,
        soulGrab,
        fireball
    }
}
