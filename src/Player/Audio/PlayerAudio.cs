/*
 * Plays the player's sounds and mirrors them to other clients. On the local player, Update times
 * footsteps and suit rustle from the movement state, picks a clip index, and plays it at once. The
 * index is then sent in a Command to the server, which repeats it in a ClientRpc so remote copies
 * play the same entry from their own clip lists. Throw and pick-up events from the inventory view
 * follow the same local-then-network path. Money increases only play a non-networked 2D cue.
 * Environment changes switch the ambient loop through the audio service.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Game.Infrastructure.Core.Player.Inventory;
using Game.Infrastructure.Core.Player.Movement;
using Game.Infrastructure.Core.Player.Movement.States;
using Game.Infrastructure.Core.Services.Audio;
using Game.Infrastructure.Core.Services.Money;
using Game.Infrastructure.Injection;
using Game.Infrastructure.Utils;
using Mirror;
using R3;
using UnityEngine;

namespace Game.Infrastructure.Core.Player.Audio
{
    public class PlayerAudio : NetworkBehaviour
    {
        /// <summary>
        /// Seconds between footsteps; the suit rustle plays halfway through each interval.
        /// </summary>
        [SerializeField] private float _stepWalkInterval = 0.45f;
        [SerializeField] private float _stepRunInterval = 0.3f;
        [SerializeField] private AudioSource _audioSourceLeftFoot;
        [SerializeField] private AudioSource _audioSourceRightFoot;
        [SerializeField] private AudioSource _audioSourceNoiseSuit;
        [SerializeField] private AudioSource _audioSourceEffects;
        [SerializeField] private AudioSource _audioSource2DEffects;
        [SerializeField] private List<AudioClip> _footStepsClips;
        [SerializeField] private List<AudioClip> _footStepsRunClips;
        [SerializeField] private List<AudioClip> _noiseSuitClips;
        [SerializeField] private List<AudioClip> _throwClips;
        [SerializeField] private List<AudioClip> _pickUpClips;
        [SerializeField] private AudioClip _addMoney;
        [SerializeField] private AudioClip _stationAmbientClip;
        [SerializeField] private AudioClip _spaceAmbientClip;
        [SerializeField] private float _ambientFadeTime = 1.2f;
        [SerializeField] private PlayerMovement _playerMovement;
        [SerializeField] private PlayerInventoryView _inventoryView;
        [SerializeField] private SteamPlayer _steamPlayer;

        private PlayerMovementContext _playerMovementContext;
        private IMoneyService _moneyService;
        private IAudioService _audioService;
        /// <summary>
        /// Recent-pick history for GetRandomClipIndex: after each pick, the "last" field takes the
        /// old "previous" value and "previous" takes the new index; -1 excludes nothing.
        /// </summary>
        private int _lastFootStepClipIndex = -1;
        private int _previousFootStepClipIndex = -1;
        private int _lastNoiseSuitClipIndex = -1;
        private int _previousNoiseSuitClipIndex = -1;

        private float _stepTimer;
        private bool _noiseSuitPlayed;
        /// <summary>
        /// Flipped after every step; starting false means the first footstep uses the right-foot
        /// source.
        /// </summary>
        private bool _playSoundLeftFoot;

        private void Start()
        {
            // Assigned on every copy before the local-player check, though only the local copy
            // reads it in Update.
            _playerMovementContext = _playerMovement.Context;

            if (!isLocalPlayer)
                return;
            _audioService = ServiceLocator.G.Get<IAudioService>();
            _steamPlayer.LocalEnvironmentChanged += OnEnvironmentChanged;
            _inventoryView.ItemThrown += PlaySoundThrowItem;
            _inventoryView.ItemPickedUp += PlaySoundPickUpItem;
            _moneyService = ServiceLocator.G.Get<IMoneyService>();

            // Pairwise emits consecutive (old, new) pairs, so the sound plays only when the
            // balance rises, never for the first value or a decrease; the subscription ends with
            // the object's destroy token.
            _moneyService.Money
                .Pairwise()
                .Where(pair => pair.Item2 > pair.Item1)
                .Subscribe(_ =>
                {
                    PlayAddMoneySound();
                })
                .RegisterTo(destroyCancellationToken);
        }

        private void Update()
        {
            if (!isLocalPlayer)
                return;

            HandleFootSteps();
        }

        private void HandleFootSteps()
        {
            // While movement is disabled the timer is frozen rather than reset.
            if (!_playerMovement.enabled)
                return;

            float interval;
            var isRunning = false;

            if (_playerMovementContext.CurrentState == _playerMovementContext.WalkingState)
            {
                interval = _stepWalkInterval;
            }
            else if (_playerMovementContext.CurrentState ==
                     _playerMovementContext.RunningState)
            {
                interval = _stepRunInterval;
                isRunning = true;
            }
            else
            {
                // Leaving walk or run restarts the cycle, so the first step after starting to move
                // comes a full interval later.
                _stepTimer = 0f;
                _noiseSuitPlayed = false;
                return;
            }

            _stepTimer += Time.deltaTime;

            // With the 0.45 s walk interval the rustle fires at 0.225 s and the footstep at 0.45
            // s.
            var noiseSuitTime = interval / 2f;

            if (!_noiseSuitPlayed && _stepTimer >= noiseSuitTime)
            {
                _noiseSuitPlayed = true;
                PlayNoiseSuit();
            }

            if (_stepTimer < interval)
                return;

            // Resetting to zero, not subtracting the interval, discards any overshoot from a long
            // frame.
            _stepTimer = 0f;
            _noiseSuitPlayed = false;
            PlayFootstep(isRunning);
        }

        private void PlayFootstep(bool isRunning)
        {
            List<AudioClip> clips = isRunning ? _footStepsRunClips : _footStepsClips;
            // Walking and running clips share one history although they are different lists, so
            // the exclusion is by index only.
            var clipIndex = GetRandomClipIndex(clips, _lastFootStepClipIndex, _previousFootStepClipIndex);
            _lastFootStepClipIndex = _previousFootStepClipIndex;
            _previousFootStepClipIndex = clipIndex;

            var playLeftFoot = _playSoundLeftFoot;
            _playSoundLeftFoot = !_playSoundLeftFoot;

            PlayFootstepLocal(clipIndex, playLeftFoot, isRunning);
            // The local copy plays immediately; the Rpc handler skips the local player so it is
            // not heard twice.
            CmdPlayFootstep(clipIndex, playLeftFoot, isRunning);
        }

        private void PlayNoiseSuit()
        {
            var clipIndex = GetRandomClipIndex(_noiseSuitClips, _lastNoiseSuitClipIndex, _previousNoiseSuitClipIndex);
            _lastNoiseSuitClipIndex = _previousNoiseSuitClipIndex;
            _previousNoiseSuitClipIndex = clipIndex;

            PlayNoiseSuitLocal(clipIndex);
            CmdPlayNoiseSuit(clipIndex);
        }

        private void PlayFootstepLocal(int clipIndex, bool playLeftFoot, bool isRunning)
        {
            // The list is chosen again from isRunning, so the index must have been picked from
            // that same list.
            List<AudioClip> clips = isRunning ? _footStepsRunClips : _footStepsClips;

            if (playLeftFoot)
                _audioSourceLeftFoot.PlayOneShot(clips[clipIndex]);
            else
                _audioSourceRightFoot.PlayOneShot(clips[clipIndex]);
        }

        private void PlayNoiseSuitLocal(int clipIndex)
        {
            _audioSourceNoiseSuit.PlayOneShot(_noiseSuitClips[clipIndex]);
        }

        private int GetRandomClipIndex(List<AudioClip> clips, int lastClipIndex, int previousClipIndex)
        {
            // With two or fewer clips nothing is excluded, since ruling out two indices could
            // leave no choice and loop forever.
            if (clips.Count <= 2)
                return Random.Range(0, clips.Count);

            int clipIndex;
            // With three or more clips it redraws until the index differs from both recent picks;
            // with exactly three only one index is possible.
            do
            {
                clipIndex = Random.Range(0, clips.Count);
            } while (clipIndex == lastClipIndex || clipIndex == previousClipIndex);

            return clipIndex;
        }

        private void PlaySoundThrowItem()
        {
            // Throw and pick-up sounds use no repeat history; any clip can play twice in a row.
            var clipIndex = Random.Range(0, _throwClips.Count);
            PlayThrowSoundLocal(clipIndex);
            CmdPlayThrowSound(clipIndex);
        }

        private void PlayAddMoneySound()
        {
            _audioSource2DEffects.PlayOneShot(_addMoney);
        }

        private void PlayThrowSoundLocal(int index)
        {
            _audioSourceEffects.PlayOneShot(_throwClips[index]);
        }

        private void OnEnvironmentChanged(string sceneName)
        {
            // Only a scene named "GenerationTest" starts the station ambient; any other name fades
            // the ambient out over the same time.
            if (sceneName == "GenerationTest")
                _audioService.PlayAmbient(_stationAmbientClip, _ambientFadeTime);

            else
                _audioService.StopAmbient(_ambientFadeTime);
        }

        private void PlaySoundPickUpItem()
        {
            var clipIndex = Random.Range(0, _pickUpClips.Count);
            PlayPickUpSoundLocal(clipIndex);
            CmdPlayPickUpSound(clipIndex);
        }

        private void PlayPickUpSoundLocal(int index)
        {
            _audioSourceEffects.PlayOneShot(_pickUpClips[index]);
        }

        #region Network

        /// <summary>
        /// Runs on the server when called by the owning client and only relays the indices to all
        /// clients.
        /// </summary>
        [Command]
        private void CmdPlayFootstep(int clipIndex, bool playLeftFoot, bool isRunning) =>
            RpcPlayFootstep(clipIndex, playLeftFoot, isRunning);

        [ClientRpc]
        private void RpcPlayFootstep(int clipIndex, bool playLeftFoot, bool isRunning)
        {
            // The local player already played this sound before sending the Command.
            if (isLocalPlayer)
                return;

            PlayFootstepLocal(clipIndex, playLeftFoot, isRunning);
        }

        [Command]
        private void CmdPlayNoiseSuit(int clipIndex) => RpcPlayNoiseSuit(clipIndex);

        [ClientRpc]
        private void RpcPlayNoiseSuit(int clipIndex)
        {
            if (isLocalPlayer)
                return;

            PlayNoiseSuitLocal(clipIndex);
        }

        [Command]
        private void CmdPlayThrowSound(int clipIndex) => RpcPlayThrowSound(clipIndex);

        [ClientRpc]
        private void RpcPlayThrowSound(int clipIndex)
        {
            if (isLocalPlayer)
                return;

            PlayThrowSoundLocal(clipIndex);
        }

        [Command]
        private void CmdPlayPickUpSound(int clipIndex) => RpcPlayPickUpSound(clipIndex);

        [ClientRpc]
        private void RpcPlayPickUpSound(int clipIndex)
        {
            if (isLocalPlayer)
                return;

            PlayPickUpSoundLocal(clipIndex);
        }

        #endregion

        /// <summary>
        /// Runs on every copy; removing handlers that were never added, as on remote copies, is a
        /// no-op for C# events.
        /// </summary>
        private void OnDestroy()
        {
            _inventoryView.ItemThrown -= PlaySoundThrowItem;
            _inventoryView.ItemPickedUp -= PlaySoundPickUpItem;
            _steamPlayer.LocalEnvironmentChanged -= OnEnvironmentChanged;
        }
    }
}
