/*
 * Completes a boombox use on the server. It reads the held slot's BoomboxData, then either
 * advances the track or flips playing. It writes the state back through the inventory so clients
 * receive it, and finally tells every client to play a click at the player's position.
 */
using System;
using Game.Infrastructure.Core.Interactions.World.Actions.Base;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Core.Player.Inventory;
using Game.Infrastructure.Networks.Messages;
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Interactions.World.Actions.Boombox
{
    /// <summary>
    /// Turns the held boombox on or off, or steps to the next track when _nextTrack is set.
    /// </summary>
    [Serializable]
    public class BoomboxUseAction : ItemUseAction
    {
        [SerializeField] private bool _nextTrack;
        [SerializeField] private string _clickSoundName = "click";
        [SerializeField, Range(0, 1)] private float _volume = 1f;

        public override void CompleteUse(SteamPlayer steamPlayer, NetworkBehaviour target)
        {
            if (!steamPlayer.TryGetComponent(out PlayerInventory playerInventory)) return;

            var slot = playerInventory.Slots[playerInventory.CurrentSlotIndex];
            var state = ItemStateData.Deserialize<BoomboxData>(slot.State);

            // TrackIndex only grows here. BoomboxVisuals wraps it, so with 3 tracks, index 4 plays
            // the track at index 1.
            if (_nextTrack) state.TrackIndex++;
            else state.IsPlaying = !state.IsPlaying;

            playerInventory.ChangeItemData(state.Serialize());

            NetworkServer.SendToAll(new PlayItemSfxMessage()
            {
                ItemId = slot.Id,
                SoundHash = Animator.StringToHash(_clickSoundName),
                Volume = _volume,
                Position = steamPlayer.transform.position
            });
        }
    }
}
