// Stand-in for the Unity physics engine's world (Unity engine internals): one world for every scene; the step
// on StandIn.Engine.PhysicsStep moves rigidbodies, stops them at colliders (a contact stops the axis it hit, and its
// friction slows the sliding along it), lets a body sleep only at rest on something or where nothing pulls it, and
// sends collision and trigger messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class PhysicsSimulation
    {
        const float Eps = 1e-4f, TouchSlop = 0.01f;
        const float Friction = 0.6f; // Unity's default material: a body resting on a floor slows by 0.6 g

        // contact pairs: (body, other body or collider); trigger pairs: (trigger, other collider)
        static readonly List<(Object a, Object b)> Contacts = new List<(Object, Object)>();
        static readonly List<(Collider t, Collider c)> Triggers = new List<(Collider, Collider)>();
        static bool _init;

        internal static void Init()
        {
            if (_init) return;
            _init = true;
            StandIn.Engine.PhysicsStep += Step;
            StandIn.Engine.Resetting += () => { Contacts.Clear(); Triggers.Clear(); Physics.gravity = Physics.DefaultGravity; };
        }

        internal static Collider[] Colliders()
        {
            var all = Object.FindObjectsOfType<Collider>();
            return Array.FindAll(all, c => c.Live);
        }

        // Live colliders with their world box and body, taken once per step or query.
        internal sealed class Shape
        {
            public Collider c;
            public Bounds b;
            public Rigidbody rb;
        }

        internal static List<Shape> Snapshot() =>
            new List<Shape>(Array.ConvertAll(Colliders(), c => new Shape { c = c, b = c.bounds, rb = c.attachedRigidbody }));

        // The axis-aligned box around a box of half-size half at center, its corners mapped by toWorld.
        internal static Bounds BoxAround(Vector3 center, Vector3 half, Func<Vector3, Vector3> toWorld)
        {
            var b = new Bounds(toWorld(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(toWorld(center + new Vector3((i & 1) != 0 ? half.x : -half.x, (i & 2) != 0 ? half.y : -half.y, (i & 4) != 0 ? half.z : -half.z)));
            return b;
        }

        static float Min(Bounds b, int i) => b.center[i] - b.extents[i];
        static float Max(Bounds b, int i) => b.center[i] + b.extents[i];

        static bool Overlap(Bounds a, Bounds b, float eps, int skipAxis = -1)
        {
            for (int i = 0; i < 3; i++)
                if (i != skipAxis && (Min(a, i) >= Max(b, i) - eps || Max(a, i) <= Min(b, i) + eps)) return false;
            return true;
        }

        // Moves box by motion one axis at a time, stopping at the faces of live non-trigger colliders that the box
        // does not already overlap; returns the motion made. onHit(axis, collider, normal toward the box).
        internal static Vector3 Sweep(List<Shape> world, Bounds box, Vector3 motion, Func<Shape, bool> skip, Action<int, Collider, Vector3> onHit)
        {
            var obstacles = new List<(Collider c, Bounds b)>();
            foreach (var s in world)
                if (!s.c.isTrigger && !skip(s) && !Overlap(box, s.b, 1e-3f)) obstacles.Add((s.c, s.b));
            var done = Vector3.zero;
            for (int axis = 0; axis < 3; axis++)
            {
                float d = motion[axis];
                if (d == 0f) continue;
                Collider hit = null;
                foreach (var (c, b) in obstacles)
                {
                    if (!Overlap(box, b, Eps, axis)) continue;
                    float limit = d > 0f ? Min(b, axis) - Max(box, axis) : Max(b, axis) - Min(box, axis);
                    if (d > 0f ? limit > -Eps && limit < d : limit < Eps && limit > d)
                    {
                        d = d > 0f ? Mathf.Max(limit, 0f) : Mathf.Min(limit, 0f);
                        hit = c;
                    }
                }
                box.center += AxisVector(axis, d);
                done[axis] = d;
                if (hit != null) onHit?.Invoke(axis, hit, AxisVector(axis, motion[axis] > 0f ? -1f : 1f));
            }
            return done;
        }

        static Vector3 AxisVector(int axis, float v) { var r = Vector3.zero; r[axis] = v; return r; }

        static void Step(float dt)
        {
            var world = Snapshot();
            foreach (var body in Object.FindObjectsOfType<Rigidbody>())
                if (body != null && !body.isKinematic && body.gameObject.activeInHierarchy && !body.IsSleeping())
                    Integrate(body, world, dt);
            PruneContacts();
            UpdateTriggers(Snapshot());
        }

        static void Integrate(Rigidbody body, List<Shape> world, float dt)
        {
            Vector3 v = body.linearVelocity, w = body.angularVelocity;
            if (body.useGravity) v += Physics.gravity * dt;
            v *= 1f / (1f + body.linearDamping * dt);
            w *= 1f / (1f + body.angularDamping * dt);

            var own = world.FindAll(s => !s.c.isTrigger && s.rb == body);
            Vector3 motion = v * dt;
            Vector3 pull = body.useGravity ? Physics.gravity : Vector3.zero;
            // At rest only on something that holds it against the pull, or where nothing pulls.
            bool held = pull.sqrMagnitude == 0f;
            var hits = new List<(int axis, Collider c, Vector3 n)>();
            Vector3 before = v;
            Bounds box = default;
            if (own.Count > 0)
            {
                box = own[0].b;
                foreach (var s in own) box.Encapsulate(s.b);
                motion = Sweep(world, box, motion, s => s.rb == body, (axis, c, n) => hits.Add((axis, c, n)));
                foreach (var (axis, _, n) in hits)
                {
                    v[axis] = 0f;
                    held |= Vector3.Dot(n, pull) < 0f;
                }
                // Friction: each contact takes up to Friction times the speed it stopped off the sliding speed.
                foreach (var (axis, _, _) in hits)
                {
                    float slide = v.magnitude, cut = Friction * Mathf.Abs(before[axis]);
                    v = slide > cut ? v * (1f - cut / slide) : Vector3.zero;
                }
                box.center += motion;
            }
            body.transform.position += motion;
            if (w.sqrMagnitude > 0f)
                body.transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * body.transform.rotation;
            foreach (var s in world.FindAll(s => s.rb == body)) s.b = s.c.bounds;
            body.SetVelocityQuiet(v);
            body.SetAngularVelocityQuiet(w);
            if (held && v.sqrMagnitude < 1e-6f && w.sqrMagnitude < 1e-6f) body.m_Sleeping = true;
            // After the move, as Unity sends them after its step: a handler that places the body keeps its place.
            foreach (var (_, other, n) in hits) OnContact(body, own, box, other, n, before);
        }

        static void OnContact(Rigidbody body, List<Shape> own, Bounds box, Collider other, Vector3 normal, Vector3 velocity)
        {
            Rigidbody otherBody = other.attachedRigidbody;
            Object key = otherBody != null ? otherBody : other;
            if (Find(Contacts, body, key) >= 0 || Find(Contacts, key, body) >= 0) return;
            Contacts.Add((body, key));

            Bounds ob = other.bounds;
            var point = Vector3.zero;
            for (int i = 0; i < 3; i++)
                point[i] = normal[i] != 0f ? (normal[i] > 0f ? Min(box, i) : Max(box, i))
                    : (Mathf.Max(Min(box, i), Min(ob, i)) + Mathf.Min(Max(box, i), Max(ob, i))) * 0.5f;
            Collider mine = own[0].c;
            foreach (var s in own) if (Overlap(s.b, ob, -TouchSlop)) { mine = s.c; break; }
            Vector3 rel = (otherBody != null ? otherBody.linearVelocity : Vector3.zero) - velocity;

            Send(mine, "OnCollisionEnter", new Collision { collider = other, relativeVelocity = rel, m_Contacts = new[] { new ContactPoint { point = point, normal = normal } } });
            Send(other, "OnCollisionEnter", new Collision { collider = mine, relativeVelocity = -rel, m_Contacts = new[] { new ContactPoint { point = point, normal = -normal } } });
        }

        // A contact pair lasts while the two stay within a small gap of each other.
        static void PruneContacts()
        {
            Contacts.RemoveAll(p => p.a == null || p.b == null || !Touching(p.a, p.b));
        }

        static bool Touching(Object a, Object b)
        {
            var ca = Shapes(a);
            foreach (var x in Shapes(b))
                foreach (var y in ca)
                    if (Overlap(x.bounds, y.bounds, -TouchSlop)) return true;
            return false;
        }

        static IEnumerable<Collider> Shapes(Object o)
        {
            if (o is Collider c) { if (c.Live && !c.isTrigger) yield return c; yield break; }
            var body = (Rigidbody)o;
            if (!body.gameObject.activeInHierarchy) yield break;
            foreach (var x in body.GetComponentsInChildren<Collider>())
                if (x.Live && !x.isTrigger && x.attachedRigidbody == body) yield return x;
        }

        static int Find<T>(List<(T, T)> list, T a, T b) where T : class =>
            list.FindIndex(p => ReferenceEquals(p.Item1, a) && ReferenceEquals(p.Item2, b));

        static void UpdateTriggers(List<Shape> world)
        {
            var now = new List<(Collider, Collider)>();
            foreach (var ts in world)
            {
                Collider t = ts.c;
                if (!t.isTrigger) continue;
                foreach (var cs in world)
                {
                    Collider c = cs.c;
                    // two triggers make one pair, led by the older one
                    if (ReferenceEquals(c, t) || (c.isTrigger && c.GetInstanceID() < t.GetInstanceID())) continue;
                    if (ts.rb != null && ts.rb == cs.rb) continue;
                    if (ts.rb == null && cs.rb == null && !(t is CharacterController) && !(c is CharacterController)) continue;
                    if (Overlap(ts.b, cs.b, 0f)) now.Add((t, c));
                }
            }
            var old = Triggers.ToArray();
            Triggers.Clear();
            Triggers.AddRange(now);
            foreach (var (t, c) in old)
                if (Find(now, t, c) < 0) { Send(t, "OnTriggerExit", c); Send(c, "OnTriggerExit", t); }
            var oldList = new List<(Collider, Collider)>(old);
            foreach (var (t, c) in now)
                if (Find(oldList, t, c) < 0) { Send(t, "OnTriggerEnter", c); Send(c, "OnTriggerEnter", t); }
        }

        // To the collider's object and, if different, its rigidbody's object; nothing to a destroyed one.
        static void Send(Collider to, string message, object arg)
        {
            if (to == null) return;
            var go = to.gameObject;
            if (go == null || !go.activeInHierarchy) return;
            go.SendMessage(message, arg);
            var body = to.attachedRigidbody;
            if (body != null && body.gameObject != go) body.gameObject.SendMessage(message, arg);
        }
    }
}
