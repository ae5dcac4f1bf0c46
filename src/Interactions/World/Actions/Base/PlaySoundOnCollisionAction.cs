/*
 * Collision action that sends a sound message to all clients when an item hits something fast
 * enough. The volume scales with impact speed, and the item state is returned unchanged.
 */
using Game.Infrastructure.Networks.Messages;
using JetBrains.Annotations;
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Interactions.World.Actions.Base
{
    [System.Serializable]
    public class PlaySoundOnCollisionAction : ItemCollideAction
    {
        [SerializeField]
        private string _soundName;
        
        [SerializeField]
        private float _minCollisionVelocity = 1f;
        
        [SerializeField]
        private float _maxCollisionVelocity = 10f;
        
        [SerializeField, Range(0f, 1f)]
        private float _minVolume = 0.1f;

        public override byte[] OnCollisionEnterHandler(Collision collision, WorldItem item)
        {
            var impactSpeed = collision.relativeVelocity.magnitude;
            
            if (impactSpeed < _minCollisionVelocity) return item.State;
            
            // Speed is mapped linearly from the min to the max velocity, then held within
            // _minVolume and 1. For example, with 1 and 10: speed 5.5 gives 0.5, speed 1 gives 0
            // raised to 0.1, and speed 20 gives 1.
            float volume = Mathf.Clamp(Mathf.InverseLerp(_minCollisionVelocity, _maxCollisionVelocity, impactSpeed), _minVolume, 1f);
            
            // The message carries the Animator hash of the name, the item's data id, the volume
            // and the item's position, not a clip.
            int soundHash = Animator.StringToHash(_soundName);
            
            NetworkServer.SendToAll(new PlayItemSfxMessage
            {
                ItemId = item.ItemData.Id,
                SoundHash = soundHash,
                Volume = volume,
                Position = item.transform.position
            });
            
            return item.State;
        }
    }
}
