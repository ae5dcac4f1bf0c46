/*
 * Base component for an item's visual model. Every hook does nothing by default, so subclasses
 * such as TabletVisuals override only what they need. WorldItem feeds it state changes and
 * collisions.
 */
using UnityEngine;

namespace Game.Infrastructure.Core.Interactions.World
{
    public class ItemVisuals : MonoBehaviour
    {
        public virtual void UpdateData(byte[] data)
        {
        }
        
        public virtual void OnUseAction(bool isUsing)
        {
        }
        
        public virtual void OnNetworkCollisionEnter(Vector3 contactPoint, Vector3 contactNormal, float velocityMagnitude)
        {
            
        }

        public virtual void OnAimAction(bool isAiming)
        {
        }
    }
}
