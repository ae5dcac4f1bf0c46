using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Interactions.World.Actions.Base
{
    [System.Serializable]
    public class DestroySelfOnCollisionAction : ItemCollideAction
    {
        [SerializeField]
        private float _minCollisionVelocity = 3f;

        public override byte[] OnCollisionEnterHandler(Collision collision, WorldItem item)
        {
            if (collision.relativeVelocity.magnitude < _minCollisionVelocity) return item.State;
            
            // The item is destroyed, yet its old state is still returned to the caller.
            NetworkServer.Destroy(item.gameObject);
            
            return item.State;
        }
    }
}
