// Part of the small stand-in replacement for Aether.Physics2D written for this game.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using tainicom.Aether.Physics2D.Common;
using tainicom.Aether.Physics2D.Dynamics.Contacts;
using tainicom.Aether.Physics2D.Dynamics.Joints;

namespace tainicom.Aether.Physics2D.Dynamics
{
    public class World
    {
        internal const float Skin = 0.01f;   // shapes this close count as touching
        private const int VelocityIterations = 10, PositionIterations = 8;

        internal readonly List<Body> bodies = new List<Body>();
        private readonly List<Joint> joints = new List<Joint>();
        private readonly Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();
        /// <summary>
        /// Gravity is fixed when the world is made, whereas Aether's World exposes Gravity as a
        /// settable field.
        /// </summary>
        private readonly Vector2 gravity;

        public World(Vector2 gravity) => this.gravity = gravity;

        /// <summary>
        /// This returns a new copy on each call, so bodies can be removed while looping over it;
        /// Aether's BodyList is the world's live collection.
        /// </summary>
        public IEnumerable<Body> BodyList => bodies.ToArray();

        public Body CreateRectangle(float width, float height, float density, Vector2 position, float rotation = 0, BodyType bodyType = BodyType.Static)
        {
            float x = width / 2, y = height / 2;
            var corners = new[] { new Vector2(-x, -y), new Vector2(x, -y), new Vector2(x, y), new Vector2(-x, y) };
            return Add(new Body(this, bodyType, position, rotation, density, 0, corners));
        }

        public Body CreateCircle(float radius, float density, Vector2 position, BodyType bodyType = BodyType.Static)
            => Add(new Body(this, bodyType, position, 0, density, radius, null));

        public Body CreatePolygon(Vertices vertices, float density, Vector2 position, float rotation, BodyType bodyType)
            => Add(new Body(this, bodyType, position, rotation, density, 0, vertices));

        private Body Add(Body body)
        {
            bodies.Add(body);
            return body;
        }

        internal void Add(Joint joint) => joints.Add(joint);

        public void Remove(Body body)
        {
            if (!bodies.Remove(body))
                return;
            joints.RemoveAll(j => j.BodyA == body || j.BodyB == body);
            EndContacts(body);
        }

        public void Remove(Joint joint) => joints.Remove(joint);

        public void Step(float dt)
        {
            if (dt > 0)
                Solve(dt);
            UpdateContacts();
        }

        // Calls back for the fixtures the segment enters, nearest first, until the ray is clipped
        // (the callback returns a fraction), stopped (0) or runs out; -1 skips a fixture.
        public void RayCast(Func<Fixture, Vector2, Vector2, float, float> callback, Vector2 point1, Vector2 point2)
        {
            Vector2 d = point2 - point1;
            var hits = new List<(Fixture fixture, float fraction, Vector2 normal)>();
            foreach (Body body in bodies)
                if (body.enabled && body.fixture.RayCast(point1, d, out float fraction, out Vector2 normal))
                    hits.Add((body.fixture, fraction, normal));
            float max = 1;
            // Hits are handed to the callback sorted by fraction; Aether reports them in no fixed
            // order.
            foreach (var hit in hits.OrderBy(h => h.fraction))
            {
                if (hit.fraction > max)
                    break;
                float result = callback(hit.fixture, point1 + d * hit.fraction, hit.normal, hit.fraction);
                if (result == 0)
                    return;
                if (result > 0)
                    max = result;
            }
        }

        // A fixture whose shape holds the point, solid ones before sensors, or null.
        public Fixture TestPoint(Vector2 point)
        {
            // Aether returns the first fixture that holds the point, whether or not it is a
            // sensor.
            Fixture sensor = null;
            foreach (Body body in bodies)
            {
                if (!body.enabled || !body.fixture.Contains(point))
                    continue;
                if (!body.fixture.IsSensor)
                    return body.fixture;
                sensor ??= body.fixture;
            }
            return sensor;
        }

        private void Solve(float dt)
        {
            Body[] moving = bodies.Where(b => b.enabled && b.bodyType == BodyType.Dynamic).ToArray();
            Joint[] active = joints.Where(j => j.BodyA.enabled && j.BodyB.enabled).ToArray();
            float maxSpeed = 0;
            foreach (Body body in moving)
            {
                body.velocity = (body.velocity + gravity * dt) / (1 + dt * body.LinearDamping);
                maxSpeed = Math.Max(maxSpeed, body.velocity.Length());
            }
            foreach (Joint joint in active)
                maxSpeed = Math.Max(maxSpeed, joint.Prepare());

            // Velocities: nothing may approach faster than closes the gap within this step.
            float margin = 2 * maxSpeed * dt + 0.05f;
            var solid = Pairs(margin).Where(p => !p.Item1.IsSensor && !p.Item2.IsSensor).ToArray();
            var near = new List<(Body a, Body b, Vector2 normal, float bias)>();
            foreach (var (fa, fb) in solid)
            {
                float separation = Fixture.Collide(fa, fb, out Vector2 normal);
                if (separation <= margin)
                    near.Add((fa.Body, fb.Body, normal, Math.Max(separation, 0) / dt));
            }
            for (int i = 0; i < VelocityIterations; i++)
            {
                foreach (var (a, b, normal, bias) in near)
                {
                    float approach = Vector2.Dot(b.velocity - a.velocity, normal) + bias;
                    if (approach >= 0)
                        continue;
                    // Contact impulses change only linear velocity along the normal, so there is
                    // no friction, bounce or torque, unlike Aether's contact solver.
                    Vector2 impulse = normal * (approach / (a.invMass + b.invMass));
                    a.velocity += impulse * a.invMass;
                    b.velocity -= impulse * b.invMass;
                }
                foreach (Joint joint in active)
                    joint.SolveVelocity(dt);
            }

            foreach (Body body in moving)
                body.position += body.velocity * dt;

            // Positions: push whatever still overlaps fully apart, lighter bodies further.
            bool overlapping = true;
            for (int i = 0; i < PositionIterations && overlapping; i++)
            {
                overlapping = false;
                foreach (var (fa, fb) in solid)
                {
                    float separation = Fixture.Collide(fa, fb, out Vector2 normal);
                    if (separation >= 0)
                        continue;
                    overlapping = true;
                    Body a = fa.Body, b = fb.Body;
                    Vector2 push = normal * (separation / (a.invMass + b.invMass));
                    a.position += push * a.invMass;
                    b.position -= push * b.invMass;
                }
                foreach (Joint joint in active)
                    joint.SolvePosition();
            }
        }

        // Pairs of enabled fixtures that may touch, at least one of them dynamic, whose bounds come within margin.
        private List<(Fixture, Fixture)> Pairs(float margin)
        {
            var pairs = new List<(Fixture, Fixture)>();
            Body[] enabled = bodies.Where(b => b.enabled).ToArray();
            foreach (Body body in enabled)
                body.fixture.Sync();
            for (int i = 0; i < enabled.Length; i++)
            {
                if (enabled[i].bodyType != BodyType.Dynamic)
                    continue;
                Fixture a = enabled[i].fixture;
                for (int j = 0; j < enabled.Length; j++)
                {
                    Fixture b = enabled[j].fixture;
                    if (j == i || j < i && enabled[j].bodyType == BodyType.Dynamic)
                        continue;
                    if (a.lower.X > b.upper.X + margin || b.lower.X > a.upper.X + margin
                        || a.lower.Y > b.upper.Y + margin || b.lower.Y > a.upper.Y + margin)
                        continue;
                    // No collision categories or groups are checked here; Aether filters pairs by
                    // them before they collide.
                    if (!Joined(a.Body, b.Body))
                        pairs.Add((a, b));
                }
            }
            return pairs;
        }

        private bool Joined(Body a, Body b)
        {
            foreach (Joint joint in joints)
                if (!joint.CollideConnected && (joint.BodyA == a && joint.BodyB == b || joint.BodyA == b && joint.BodyB == a))
                    return true;
            return false;
        }

        private void UpdateContacts()
        {
            var touching = new HashSet<long>();
            var begun = new List<Contact>();
            foreach (var (fa, fb) in Pairs(Skin))
            {
                if (Fixture.Collide(fa, fb, out _) > Skin)
                    continue;
                long key = Math.Min(fa.id, fb.id) * (1L << 32) + Math.Max(fa.id, fb.id);
                touching.Add(key);
                if (!contacts.ContainsKey(key))
                {
                    var contact = new Contact(fa, fb, key);
                    contacts.Add(key, contact);
                    begun.Add(contact);
                }
            }
            foreach (Contact contact in contacts.Values.ToArray())
                if (!touching.Contains(contact.Key))
                    End(contact);
            // Handlers may add, remove or disable bodies: each side is told only while the contact lasts.
            foreach (Contact contact in begun)
            {
                if (!Alive(contact))
                    continue;
                contact.BegunA = true;
                contact.FixtureA.Body.Collided(contact.FixtureB, contact);
                if (!Alive(contact))
                    continue;
                contact.BegunB = true;
                contact.FixtureB.Body.Collided(contact.FixtureA, contact);
            }
        }

        private bool Alive(Contact contact) => contacts.TryGetValue(contact.Key, out Contact current) && current == contact;

        internal void EndContacts(Body body)
        {
            foreach (Contact contact in contacts.Values.ToArray())
                if (contact.FixtureA.Body == body || contact.FixtureB.Body == body)
                    End(contact);
        }

        private void End(Contact contact)
        {
            if (!Alive(contact))
                return;
            contacts.Remove(contact.Key);
            if (contact.BegunA)
                contact.FixtureA.Body.Separated(contact.FixtureB, contact);
            if (contact.BegunB)
                contact.FixtureB.Body.Separated(contact.FixtureA, contact);
        }
    }
}
