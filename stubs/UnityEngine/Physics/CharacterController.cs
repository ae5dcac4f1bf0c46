// Stand-in for UnityEngine.CharacterController (Unity engine): an upright capsule (as its box, which does not turn
// with the body) moved by Move, stopped by non-trigger colliders; it rests skinWidth above what it stands on, and is
// grounded when such a collider is within a little more than that under it after the move.
using System;

namespace UnityEngine
{
    public class CharacterController : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public float radius { get; set; } = 0.5f;
        [field: SerializeField] public float height { get; set; } = 2f;
        [field: SerializeField] public float skinWidth { get; set; } = 0.08f;

        public bool isGrounded { get; private set; }

        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f);
        internal override Vector3 ToWorld(Vector3 local) => transform.position + Vector3.Scale(local, transform.lossyScale);

        public void Move(Vector3 motion)
        {
            if (!Live) return;
            bool below = false;
            var world = PhysicsSimulation.Snapshot();
            Func<PhysicsSimulation.Shape, bool> own = s => s.c == this || s.c.transform.IsChildOf(transform);
            transform.position += PhysicsSimulation.Sweep(world, bounds, motion, own, (axis, hit, n) => below |= axis == 1 && n.y > 0f);
            float reach = skinWidth + 0.02f, gap = -PhysicsSimulation.Sweep(world, bounds, new Vector3(0f, -reach, 0f), own, null).y;
            isGrounded = below || gap < reach;
            if (gap < skinWidth) transform.position += PhysicsSimulation.Sweep(world, bounds, new Vector3(0f, skinWidth - gap, 0f), own, null);
        }
    }
}
