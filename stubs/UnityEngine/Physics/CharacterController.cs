// Stand-in for UnityEngine.CharacterController (Unity engine): a capsule (as its box) moved by Move, stopped by
// non-trigger colliders; grounded when such a collider is right under it after the move.
using System;

namespace UnityEngine
{
    public class CharacterController : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public float radius { get; set; } = 0.5f;
        [field: SerializeField] public float height { get; set; } = 2f;

        public bool isGrounded { get; private set; }

        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f);

        public void Move(Vector3 motion)
        {
            if (!Live) return;
            bool below = false;
            var world = PhysicsSimulation.Snapshot();
            Func<PhysicsSimulation.Shape, bool> own = s => s.c == this || s.c.transform.IsChildOf(transform);
            Vector3 moved = PhysicsSimulation.Sweep(world, bounds, motion, own, (axis, hit, n) => below |= axis == 1 && n.y > 0f);
            transform.position += moved;
            isGrounded = below || PhysicsSimulation.Sweep(world, bounds, new Vector3(0f, -0.02f, 0f), own, null).y > -0.02f;
        }
    }
}
