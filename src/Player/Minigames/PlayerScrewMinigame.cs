using System.Threading;
using Game.Infrastructure.Core.Player.Camera;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Game.Infrastructure.Core.Player.Minigames
{
    /// <summary>
    /// The owner turns a screw by circling the mouse: the mouse moves a pointer around a centre,
    /// and every clockwise turn of it around the centre is fed to the target in turns (1 = a full
    /// circle); the camera does not look around meanwhile. The server side holds the token of the
    /// current use sound.
    /// </summary>
    public class PlayerScrewMinigame : NetworkBehaviour
    {
        [Tooltip("How far the pointer sits from the centre, in mouse delta units")]
        [SerializeField] private float _radius = 100f;
        [SerializeField] private PlayerCamera _playerCamera;

        private IRotaryMinigameTarget _target;
        private Vector2 _pointer;
        private CancellationTokenSource _audioTokenSource;

        /// <summary>
        /// A turn the minigame reports: clockwise, and at most half a circle a frame, as the
        /// pointer's angle moves by at most 180 degrees.
        /// </summary>
        public static bool IsTurn(float turns) => turns > 0f && turns <= 0.5f;

        [TargetRpc]
        public void TargetStartMinigame(NetworkBehaviour target)
        {
            _target = target as IRotaryMinigameTarget;
            _pointer = new Vector2(0f, _radius);

            if (_playerCamera != null)
                _playerCamera.enabled = false;
        }

        [TargetRpc]
        public void TargetStopMinigame()
        {
            _target = null;

            if (_playerCamera != null)
                _playerCamera.enabled = true;
        }

        /// <summary>
        /// Cancels the previous use sound and returns the token for the next one.
        /// </summary>
        [Server]
        public CancellationToken RefreshAudioToken()
        {
            StopAudio();
            _audioTokenSource = new CancellationTokenSource();
            return _audioTokenSource.Token;
        }

        [Server]
        public void StopAudio()
        {
            _audioTokenSource?.Cancel();
            _audioTokenSource?.Dispose();
            _audioTokenSource = null;
        }

        private void Update()
        {
            if (_target == null || !isLocalPlayer || Mouse.current == null)
                return;

            var delta = Mouse.current.delta.ReadValue();

            if (delta == Vector2.zero)
                return;

            var before = Mathf.Atan2(_pointer.y, _pointer.x) * Mathf.Rad2Deg;
            // The pointer stays on the circle, so only movement around the centre turns it.
            _pointer = (_pointer + delta).normalized * _radius;
            var after = Mathf.Atan2(_pointer.y, _pointer.x) * Mathf.Rad2Deg;

            // Clockwise on screen is a falling angle.
            var turns = -Mathf.DeltaAngle(before, after) / 360f;

            if (IsTurn(turns))
                _target.AddProgressFromClient(turns);
        }

        private void OnDestroy()
        {
            _audioTokenSource?.Cancel();
            _audioTokenSource?.Dispose();
        }
    }
}
