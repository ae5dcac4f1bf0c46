/*
 * When a use completes, this moves the tablet page counter stored in the player's held slot
 * forward or back. It writes the new state back through the inventory, then sends a click-sound
 * message from the server to all clients. The counter is not bounded here; TabletVisuals wraps it
 * into the page list. A player without a PlayerInventory gets neither a state change nor a sound.
 */
using System;
using Game.Infrastructure.Core.Interactions.World.Actions;
using Game.Infrastructure.Core.Interactions.World.Actions.Base;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Core.Player.Inventory;
using Game.Infrastructure.Networks.Messages;
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Interactions.World.Actions.Tablet
{
    [Serializable]
    public class TabletChangePageAction : ItemUseAction
    {
        [SerializeField] private bool _isForward = true;
        [SerializeField] private string _clickSoundName = "click";
        [SerializeField, Range(0, 1)] private float _volume = 1f;

        public override void CompleteUse(SteamPlayer steamPlayer, NetworkBehaviour target)
        {
            if (!steamPlayer.TryGetComponent(out PlayerInventory playerInventory)) return;

            var slot = playerInventory.Slots[playerInventory.CurrentSlotIndex];
            
            // A slot with no stored state starts from a fresh TabletData. So the first forward
            // click gives a counter of 1, and the first back click gives -1.
            var state = (slot.State == null || slot.State.Length == 0) 
                ? new TabletData() 
                : ItemStateData.Deserialize<TabletData>(slot.State);

            if (_isForward) state.PageCounter++;
            else state.PageCounter--;

            playerInventory.ChangeItemData(state.Serialize());

            // Hashed with the same function ItemAudioConfig uses to key its clips, so this name
            // has to match a SoundEntry name there for the hash to resolve.
            var hash = Animator.StringToHash(_clickSoundName);
            NetworkServer.SendToAll(new PlayItemSfxMessage()
            {
                ItemId = slot.Id,
                SoundHash = hash,
                Volume = _volume,
                Position = steamPlayer.transform.position
            });
        }
    }
}
