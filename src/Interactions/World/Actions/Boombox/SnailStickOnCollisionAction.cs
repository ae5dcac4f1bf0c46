/*
 * Collision action that sticks a snail item to whatever it hits. A non-kinematic item that hits
 * fast enough has its physics frozen, its collider turned into a trigger, and is placed on the
 * contact point and parented to the hit transform. The resulting pose is written into SnailData
 * for other clients to apply. An already kinematic item is skipped, so a snail that is already
 * stuck is not moved again.
 */
using Game.Infrastructure.Core.Interactions.World.Actions.Base;
using UnityEngine;

namespace Game.Infrastructure.Core.Interactions.World.Actions.Boombox
{
    [System.Serializable]
    public class SnailStickOnCollisionAction : ItemCollideAction
    {
        [SerializeField]
        private float _minCollisionVelocity = 1f;
        
        public override byte[] OnCollisionEnterHandler(Collision collision, WorldItem item)
        {
            var itemRigidbody = item.GetComponent<Rigidbody>();
            if (itemRigidbody != null && itemRigidbody.isKinematic)
            {
                return item.State;
            }
            if (collision.relativeVelocity.magnitude < _minCollisionVelocity)
            {
                return item.State;
            }
            
            StickToSurface(collision, item);

            var data = ItemStateData.Deserialize<SnailData>(item.State);
            data.IsStuck = true;

            // With a networked parent, the pose is stored as local position and rotation together
            // with the parent's netId. Otherwise netId 0 marks the pose as world space.
            var parentIdentity = collision.gameObject.GetComponent<Mirror.NetworkIdentity>();
            if (parentIdentity != null)
            {
                data.ParentNetId = parentIdentity.netId;
                data.Position = item.transform.localPosition;
                data.Rotation = item.transform.localRotation;
            }
            else
            {
                data.ParentNetId = 0;
                data.Position = item.transform.position;
                data.Rotation = item.transform.rotation;
            }

            return data.Serialize();
        }

        private void StickToSurface(Collision collision, WorldItem item)
        {
            var itemRigidbody = item.GetComponent<Rigidbody>();
            if (itemRigidbody != null)
            {
                // Clearing velocity and making the body kinematic stops physics from moving the
                // item away from the contact point.
                itemRigidbody.linearVelocity = Vector3.zero;
                itemRigidbody.angularVelocity = Vector3.zero;
                itemRigidbody.useGravity = false;
                itemRigidbody.isKinematic = true;
            }

            if (item.Collider != null)
            {
                item.Collider.isTrigger = true;
            }
            
            // The item is placed 0.01 units out along the first contact's normal, with its up axis
            // turned to match that normal, then parented so it follows the hit object.
            item.transform.position = collision.contacts[0].point + (collision.contacts[0].normal * 0.01f);
            item.transform.rotation = Quaternion.FromToRotation(Vector3.up, collision.contacts[0].normal);
            item.transform.SetParent(collision.transform);
        }
    }
}
