// Stand-in for Farseer Physics, the 2D physics engine the game was written against; no registry
// here serves it. Only the members the game calls, doing their work in the plainest form: units are
// metres, bodies collide as the axis-aligned boxes around their fixtures, rotation stays 0, and a
// body held by a revolute joint keeps its place relative to the other body.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;

namespace FarseerPhysics.Dynamics {
    public enum BodyType {
        Static,
        Dynamic
    }

    public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);

    public class World {
        public Vector2 gravity;
        internal List<Body> bodies = new List<Body>();

        public World(Vector2 gravity) {
            this.gravity = gravity;
        }

        public void AddJoint(RevoluteJoint joint) {
            joint.bodyB.joint = joint;
            joint.offset = joint.bodyB.Position - joint.bodyA.Position;
        }

        public void Step(float dt) {
            foreach (Body body in bodies) {
                if (body.joint != null) {
                    body.Position = body.joint.bodyA.Position + body.joint.offset;
                } else if (body.Moves) {
                    body.velocity += dt * (gravity + body.force / body.Mass);
                    body.velocity *= 1 / (1 + dt * body.LinearDamping);
                    body.Position += body.velocity * dt;
                }
                body.force = Vector2.Zero;
            }
            for (int i = 0; i < bodies.Count; i++) {
                for (int j = i + 1; j < bodies.Count; j++) {
                    Collide(bodies[i], bodies[j]);
                }
            }
        }

        private void Collide(Body a, Body b) {
            if (!a.Enabled || !b.Enabled || a.fixtures.Count == 0 || b.fixtures.Count == 0 || (a.BodyType == BodyType.Static && b.BodyType == BodyType.Static)
                || a.ignored.Contains(b) || b.ignored.Contains(a)) {
                return;
            }
            Vector2 aMin, aMax, bMin, bMax;
            a.GetBounds(out aMin, out aMax);
            b.GetBounds(out bMin, out bMax);
            Vector2 low = Vector2.Max(aMin, bMin), high = Vector2.Min(aMax, bMax), overlap = high - low;
            if (overlap.X <= 0 || overlap.Y <= 0) {
                return;
            }
            Vector2 direction = (bMin + bMax) - (aMin + aMax);
            Vector2 normal = overlap.X < overlap.Y ? new Vector2(direction.X < 0 ? -1 : 1, 0) : new Vector2(0, direction.Y < 0 ? -1 : 1);
            Contact contact = new Contact(normal, (low + high) / 2);
            bool aKeeps = a.OnCollision == null || a.OnCollision(a.fixtures[0], b.fixtures[0], contact);
            bool bKeeps = b.OnCollision == null || b.OnCollision(b.fixtures[0], a.fixtures[0], contact);
            float aShare = a.Moves ? 1 / a.Mass : 0, bShare = b.Moves ? 1 / b.Mass : 0;
            if (!aKeeps || !bKeeps || aShare + bShare == 0) {
                return;
            }
            float depth = Math.Min(overlap.X, overlap.Y) / (aShare + bShare);
            a.Position -= normal * depth * aShare;
            b.Position += normal * depth * bShare;
            float approach = Vector2.Dot(b.velocity - a.velocity, normal);
            if (approach < 0) {
                float impulse = -(1 + Math.Max(a.Restitution, b.Restitution)) * approach / (aShare + bShare);
                a.velocity -= normal * impulse * aShare;
                b.velocity += normal * impulse * bShare;
            }
        }
    }

    public class Body {
        internal List<Fixture> fixtures = new List<Fixture>();
        internal List<Body> ignored = new List<Body>();
        internal Vector2 velocity, force;
        internal float mass;
        internal RevoluteJoint joint;

        public Vector2 Position { get; set; }
        /// <summary>
        /// Rotation is always 0 in this stub and AngularDamping is never used; real Farseer bodies
        /// turn under contacts and joints.
        /// </summary>
        public float Rotation { get; private set; }
        public BodyType BodyType { get; set; }
        public float Restitution { get; set; }
        public float LinearDamping { get; set; }
        public float AngularDamping { get; set; }
        public bool Enabled { get; set; } = true;
        public OnCollisionEventHandler OnCollision;

        public Body(World world) {
            world.bodies.Add(this);
        }

        public float Mass {
            get {
                if (mass > 0) {
                    return mass;
                }
                float sum = 0;
                foreach (Fixture fixture in fixtures) {
                    sum += fixture.density * fixture.area;
                }
                return sum > 0 ? sum : 1;
            }
            set { mass = value; }
        }

        internal bool Moves {
            get { return Enabled && BodyType == BodyType.Dynamic && joint == null; }
        }

        internal void GetBounds(out Vector2 min, out Vector2 max) {
            min = new Vector2(float.MaxValue);
            max = new Vector2(float.MinValue);
            foreach (Fixture fixture in fixtures) {
                foreach (Vector2 vertex in fixture.vertices) {
                    min = Vector2.Min(min, Position + vertex);
                    max = Vector2.Max(max, Position + vertex);
                }
            }
        }

        public void ApplyForce(Vector2 force) {
            this.force += force;
        }

        public void ResetDynamics() {
            velocity = force = Vector2.Zero;
        }

        public void IgnoreCollisionWith(Body other) {
            ignored.Add(other);
        }

        public Fixture CreateFixture(PolygonShape shape) {
            Fixture fixture = new Fixture(this, shape.vertices, shape.density);
            fixtures.Add(fixture);
            return fixture;
        }
    }

    public class Fixture {
        internal Vertices vertices;
        internal float density, area;

        public Body Body { get; private set; }

        internal Fixture(Body body, Vertices vertices, float density) {
            Body = body;
            this.vertices = vertices;
            this.density = density;
            for (int i = 0; i < vertices.Count; i++) {
                Vector2 a = vertices[i], b = vertices[(i + 1) % vertices.Count];
                area += (a.X * b.Y - b.X * a.Y) / 2;
            }
            area = Math.Abs(area);
        }
    }
}

namespace FarseerPhysics.Dynamics.Contacts {
    public class Manifold {
        public int PointCount { get; internal set; }
    }

    public class Contact {
        private Vector2 normal, point;

        public Manifold Manifold { get; private set; }

        internal Contact(Vector2 normal, Vector2 point) {
            this.normal = normal;
            this.point = point;
            Manifold = new Manifold { PointCount = 1 };
        }

        /// <summary>
        /// Fills only the first point, taken from the box overlap; real Farseer computes the actual
        /// contact points of the shapes.
        /// </summary>
        public void GetWorldManifold(ref Vector2 normal, ref FixedArray2<Vector2> points) {
            normal = this.normal;
            points[0] = point;
        }
    }
}

namespace FarseerPhysics.Dynamics.Joints {
    public class RevoluteJoint {
        internal Body bodyA, bodyB;
        internal Vector2 offset;

        /// <summary>
        /// These limits are stored but never applied in this stub, unlike a real revolute joint.
        /// </summary>
        public float LowerLimit { get; set; }
        public float UpperLimit { get; set; }
        public bool LimitEnabled { get; set; }

        internal RevoluteJoint(Body bodyA, Body bodyB) {
            this.bodyA = bodyA;
            this.bodyB = bodyB;
        }
    }
}

namespace FarseerPhysics.Collision.Shapes {
    public class PolygonShape {
        internal Vertices vertices = new Vertices();
        internal float density;

        public PolygonShape(float density) {
            this.density = density;
        }

        public void SetAsBox(float halfWidth, float halfHeight) {
            vertices = new Vertices { new Vector2(-halfWidth, -halfHeight), new Vector2(halfWidth, -halfHeight), new Vector2(halfWidth, halfHeight), new Vector2(-halfWidth, halfHeight) };
        }
    }
}

namespace FarseerPhysics.Common {
    public class Vertices : List<Vector2> {
        public void Scale(ref Vector2 value) {
            for (int i = 0; i < Count; i++) {
                this[i] *= value;
            }
        }
    }

    public struct FixedArray2<T> {
        private T value0, value1;

        public T this[int index] {
            get { return index == 0 ? value0 : value1; }
            set {
                if (index == 0) {
                    value0 = value;
                } else {
                    value1 = value;
                }
            }
        }
    }

    public static class PolygonTools {
        /// <summary>
        /// Returns only the bounding box of the non-transparent pixels and ignores holeDetection;
        /// real Farseer traces the outline of the shape.
        /// </summary>
        public static Vertices CreatePolygon(uint[] data, int width, bool holeDetection) {
            int left = width, top = data.Length, right = -1, bottom = -1;
            for (int i = 0; i < data.Length; i++) {
                if ((data[i] >> 24) != 0) {
                    left = Math.Min(left, i % width);
                    right = Math.Max(right, i % width + 1);
                    top = Math.Min(top, i / width);
                    bottom = Math.Max(bottom, i / width + 1);
                }
            }
            return new Vertices { new Vector2(left, top), new Vector2(right, top), new Vector2(right, bottom), new Vector2(left, bottom) };
        }
    }
}

namespace FarseerPhysics.Common.Decomposition {
    public static class BayazitDecomposer {
        /// <summary>
        /// Returns the polygon as one piece; real Farseer splits a concave polygon into convex
        /// parts.
        /// </summary>
        public static List<Vertices> ConvexPartition(Vertices vertices) {
            return new List<Vertices> { vertices };
        }
    }
}

namespace FarseerPhysics.Factories {
    public static class BodyFactory {
        public static Body CreateBody(World world, Vector2 position) {
            return new Body(world) { Position = position };
        }

        public static Body CreateRectangle(World world, float width, float height, float density, Vector2 position) {
            Body body = CreateBody(world, position);
            PolygonShape shape = new PolygonShape(density);
            shape.SetAsBox(width / 2, height / 2);
            body.CreateFixture(shape);
            return body;
        }

        /// <summary>
        /// Makes a square box fixture with a circle's area for its mass; real Farseer attaches a
        /// circle shape that also collides as a circle.
        /// </summary>
        public static Body CreateCircle(World world, float radius, float density, Vector2 position) {
            Body body = CreateRectangle(world, 2 * radius, 2 * radius, density, position);
            body.fixtures[0].area = MathHelper.Pi * radius * radius;
            return body;
        }
    }

    public static class FixtureFactory {
        public static List<Fixture> AttachCompoundPolygon(List<Vertices> list, float density, Body body) {
            foreach (Vertices vertices in list) {
                body.fixtures.Add(new Fixture(body, vertices, density));
            }
            return body.fixtures;
        }
    }

    public static class JointFactory {
        /// <summary>
        /// The anchor is ignored, and World.AddJoint only pins bodyB at its current offset from
        /// bodyA; a real revolute joint lets the bodies turn about the anchor.
        /// </summary>
        public static RevoluteJoint CreateRevoluteJoint(Body bodyA, Body bodyB, Vector2 anchor) {
            return new RevoluteJoint(bodyA, bodyB);
        }
    }
}
