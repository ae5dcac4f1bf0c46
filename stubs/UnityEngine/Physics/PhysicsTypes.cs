// Stand-in for UnityEngine physics enums and hit records (Unity engine): QueryTriggerInteraction, ForceMode,
// RigidbodyInterpolation, RaycastHit, ContactPoint, Collision; plain data.

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
    public enum ForceMode { Impulse = 1 }
    public enum RigidbodyInterpolation { None }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    // What the receiver hit: the other collider, its body, the contact and the velocity of the other relative to the receiver.
    public class Collision
    {
        internal ContactPoint[] m_Contacts;

        public Collider collider { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform => rigidbody != null ? rigidbody.transform : collider != null ? collider.transform : null;
        public GameObject gameObject => transform != null ? transform.gameObject : null;
        public int contactCount => m_Contacts.Length;
        public ContactPoint[] contacts => (ContactPoint[])m_Contacts.Clone();
        public ContactPoint GetContact(int index) => m_Contacts[index];
    }
}
