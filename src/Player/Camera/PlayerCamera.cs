/*
 * Drives the local player's camera in LateUpdate. Only the local player's instance subscribes to
 * spectating changes and the spectate keys; any other instance leaves _subscribed false and does
 * nothing each frame. Outside spectating it applies the mouse delta while the cursor is locked.
 * While spectating it places the camera on a living player, or at the ship view when nobody lives.
 * Leaving spectating restores the camera's starting local pose and levels the pitch.
 */
using System.Collections.Generic;
using Game.Infrastructure.Core.Input;
using Game.Infrastructure.Core.Player.Charge;
using Game.Infrastructure.Core.Services.GamePlayers;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Game.Infrastructure.Core.Player.Camera
{
    /// <summary>
    /// Mouse look for the local player: yaw turns the body, pitch tilts the camera. While the
    /// player is dead the camera follows a living player, cycled with the spectate keys, or sits at
    /// the ship's view point when nobody lives.
    /// </summary>
    public class PlayerCamera : MonoBehaviour
    {
        [SerializeField] private UnityEngine.Camera _camera;
        [SerializeField] private Transform _body;
        [SerializeField] private SteamPlayer _steamPlayer;
        [SerializeField] private float _maxPitch = 85f;
        /// <summary>
        /// Scales the raw mouse delta to degrees: at sensitivity 1 and acceleration 1, a 100 pixel
        /// move turns 1 degree.
        /// </summary>
        [SerializeField] private float _sensitivityScale = 0.01f;

        private float _sensitivity = 1f;
        private float _acceleration = 1f;
        private float _pitch;

        private IInputSystem _inputSystem;
        private bool _isSpectating;
        private int _spectateIndex;
        /// <summary>
        /// The camera's local pose under its parent, captured in Start. It serves as the offset
        /// from a spectated player and restores the view afterwards.
        /// </summary>
        private Vector3 _localPosition;
        private Quaternion _localRotation;
        private bool _subscribed;

        public void SetSensitivity(float sensitivity) => _sensitivity = sensitivity;

        public void SetMouseAcceleration(float acceleration) => _acceleration = acceleration;

        public void SetFOV(float fov)
        {
            if (_camera != null)
                _camera.fieldOfView = fov;
        }

        private void Start()
        {
            _localPosition = transform.localPosition;
            _localRotation = transform.localRotation;

            if (_steamPlayer == null || !_steamPlayer.isLocalPlayer)
                return;

            _inputSystem = ServiceLocator.G.Get<IInputSystem>();
            _steamPlayer.SpectatingChanged += OnSpectatingChanged;
            _inputSystem.PlayerSpecNextPlayerPerformed += NextTarget;
            _inputSystem.PlayerSpecPrevPlayerPerformed += PreviousTarget;
            _subscribed = true;
        }

        private void LateUpdate()
        {
            if (!_subscribed)
                return;

            if (_isSpectating)
                FollowTarget();
            else if (Cursor.lockState == CursorLockMode.Locked && Mouse.current != null)
                Look(Mouse.current.delta.ReadValue());
        }

        private void Look(Vector2 delta)
        {
            // Skipping a zero delta also avoids Pow(0, negative) when acceleration is below 1.
            float magnitude = delta.magnitude;
            if (magnitude <= 0f)
                return;

            // Acceleration 1 is linear; above 1 fast moves turn further than slow ones.
            var scaled = delta * (_sensitivity * _sensitivityScale * Mathf.Pow(magnitude, _acceleration - 1f));

            // Example with sensitivity 1 and acceleration 1.5: a delta of (0, 4) has magnitude 4,
            // giving a factor of 0.01 × 2 = 0.02, so pitch drops by 0.08. The clamp keeps pitch
            // within ±_maxPitch.
            _pitch = Mathf.Clamp(_pitch - scaled.y, -_maxPitch, _maxPitch);
            transform.localRotation = Quaternion.Euler(_pitch, 0f, 0f);

            // Yaw turns the body rather than the camera; without a body, yaw is dropped.
            if (_body != null)
                _body.Rotate(0f, scaled.x, 0f);
        }

        private void FollowTarget()
        {
            var targets = GetLivingPlayers();
            if (targets.Count > 0)
            {
                // Wraps the index both ways, so the spectate keys may run past either end: with 3
                // targets, -1 becomes 2 and 4 becomes 1.
                _spectateIndex = ((_spectateIndex % targets.Count) + targets.Count) % targets.Count;
                var target = targets[_spectateIndex].transform;
                // Places the camera where it would sit on the target, using this camera's own
                // local pose as the offset.
                transform.SetPositionAndRotation(target.TransformPoint(_localPosition), target.rotation * _localRotation);
                return;
            }

            var shipView = ServiceLocator.G.Get<IGameLocalPlayersService>()?.ShipView;
            if (shipView != null)
                transform.SetPositionAndRotation(shipView.position, shipView.rotation);
        }

        private List<SteamPlayer> GetLivingPlayers()
        {
            var players = new List<SteamPlayer>();
            // Runs every frame while spectating. The local player is excluded, and players without
            // PlayerCharge count as not living.
            foreach (var player in FindObjectsOfType<SteamPlayer>())
            {
                if (player != _steamPlayer && player.TryGetComponent(out PlayerCharge charge) && !charge.IsDead)
                    players.Add(player);
            }
            // Sorting by network id keeps the order, and so the meaning of the index, stable
            // across frames.
            players.Sort((a, b) => a.netId.CompareTo(b.netId));
            return players;
        }

        private void OnSpectatingChanged(bool isSpectating)
        {
            _isSpectating = isSpectating;
            _spectateIndex = 0;

            if (isSpectating)
                return;

            // Pitch is zeroed along with the pose so the next mouse move starts from level.
            _pitch = 0f;
            transform.localPosition = _localPosition;
            transform.localRotation = _localRotation;
        }

        private void NextTarget()
        {
            if (_isSpectating) _spectateIndex++;
        }

        private void PreviousTarget()
        {
            if (_isSpectating) _spectateIndex--;
        }

        private void OnDestroy()
        {
            if (!_subscribed)
                return;

            _steamPlayer.SpectatingChanged -= OnSpectatingChanged;
            _inputSystem.PlayerSpecNextPlayerPerformed -= NextTarget;
            _inputSystem.PlayerSpecPrevPlayerPerformed -= PreviousTarget;
        }
    }
}
