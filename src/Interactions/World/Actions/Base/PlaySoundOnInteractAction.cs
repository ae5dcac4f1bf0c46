/*
 * Interact action that plays the configured sound on the item through RpcPlaySound, passing the
 * Animator hash of _pickupSoundName, and returns the item's state unchanged.
 */
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Networks.Messages;
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Interactions.World.Actions.Base
{
    [System.Serializable]
    public class PlaySoundOnInteractAction : ItemInteractAction
    {
        [SerializeField]
        private string _pickupSoundName;
        
        public override byte[] OnInteractHandler(SteamPlayer player, WorldItem item)
        {
            int soundHash = Animator.StringToHash(_pickupSoundName);
            item.RpcPlaySound(soundHash);
            
            return item.State;
        }
    }
}
