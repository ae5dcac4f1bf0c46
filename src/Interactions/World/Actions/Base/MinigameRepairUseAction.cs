/*
 * Repair action driven by a screw minigame on the player. Starting marks the repair as in progress
 * with the held item's id, starts the minigame on the target and plays a use sound linked to the
 * minigame's audio token. Stopping clears the progress flag with -1 and stops both the minigame
 * and its audio. Completing repairs the target and, if configured, removes the held item. Start
 * and stop set the repair state even when the player has no minigame component.
 */
using Game.Infrastructure.Core.Items.RepairableItems;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Core.Player.Inventory;
using Game.Infrastructure.Core.Player.Minigames;
using Game.Infrastructure.Core.Services.Audio;
using Game.Infrastructure.Injection;
using JetBrains.Annotations;
using Mirror;
using System.Threading;
using UnityEngine;

namespace Game.Infrastructure.Core.Interactions.World.Actions.Base
{
    [System.Serializable]
    public class MinigameRepairUseAction : BaseRepairTargetUseAction
    {
        [SerializeField]
        private bool _consumeOnUse = false;
        
        /// <summary>
        /// The Animator hash of this name is the key for the clip in _audioConfig. An empty name
        /// plays no sound.
        /// </summary>
        [SerializeField]
        private string _soundName = "use";
        
        [SerializeField, Range(0f, 1f)] 
        private float _soundVolume = 1f;
        
        [SerializeField]
        private ItemAudioConfig _audioConfig;

        public override void StartUse(SteamPlayer steamPlayer, [CanBeNull]NetworkBehaviour target)
        {
            var repairable = GetRepairable(target);
            if (repairable != null)
            {
                repairable.SetRepairInProgress(GetCurrentItemId(steamPlayer));
                
                // The minigame and the sound need a PlayerScrewMinigame on the player. Without it,
                // only the in-progress flag is set.
                if (steamPlayer.TryGetComponent<PlayerScrewMinigame>(out var minigame))
                {
                    minigame.TargetStartMinigame(repairable);
                    // The CancellationToken returned by RefreshAudioToken is handed to PlaySfx, so
                    // the sound can be cancelled through that token.
                    var token = minigame.RefreshAudioToken();
                    // The sound plays at the target's position, falling back to the player's
                    // position when there is no target.
                    PlayUseSound(target != null ? target.transform.position 
                        : steamPlayer.transform.position, token);
                }
            }
        }
        
        public override void StopUse(SteamPlayer steamPlayer, [CanBeNull]NetworkBehaviour target)
        {
            var repairable = GetRepairable(target);
            if (repairable != null) 
                repairable.SetRepairInProgress(-1);
            
            // The minigame and audio are stopped even when no repairable is found, so a target
            // that can no longer be resolved still ends the minigame.
            if (steamPlayer.TryGetComponent<PlayerScrewMinigame>(out var minigame))
            {
                minigame.TargetStopMinigame();
                minigame.StopAudio();
            }
        }
        public override void CompleteUse(SteamPlayer steamPlayer, [CanBeNull]NetworkBehaviour target)
        {
            var repairable = GetRepairable(target);
            // An already repaired target returns before Repair, so no item is removed for it.
            if (repairable == null || repairable.IsRepaired) return;

            repairable.Repair();
            
            if (_consumeOnUse && steamPlayer.TryGetComponent<PlayerInventory>(out var playerInventory))
            {
                playerInventory.RemoveItem(GetCurrentItemId(steamPlayer));
            }
        }
        
        /// <summary>
        /// Plays nothing when there is no audio config, no sound name or no clip for the name's
        /// hash. Otherwise the audio service from ServiceLocator.G plays the clip at the given
        /// position and volume.
        /// </summary>
        private void PlayUseSound(Vector3 position, CancellationToken ct)
        {
            if (_audioConfig == null || string.IsNullOrEmpty(_soundName)) return;
            
            int soundHash = Animator.StringToHash(_soundName);
            var clip = _audioConfig.GetClip(soundHash);
            
            if (clip != null)
            {
                var audioService = ServiceLocator.G.Get<IAudioService>();
                audioService.PlaySfx(clip, position, _soundVolume, ct);
            }
        }
    }
}
