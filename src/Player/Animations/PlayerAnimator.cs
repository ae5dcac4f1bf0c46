/*
 * Drives the player's Animator from the movement state machine so animations follow the local
 * player's motion. Only the local player writes parameters. Continuous values (speed, local move
 * direction, vertical speed, grounded, zero-gravity drift direction) are recomputed every frame in
 * Update. One-off changes (jump, crouch, zero gravity) are set from the Entered/Exited events of
 * states in the shared PlayerMovementContext. Start subscribes to those events and OnDestroy
 * removes the same handlers.
 */
using Game.Infrastructure.Core.Player.Interactions;
using Game.Infrastructure.Core.Player.Movement;
using Game.Infrastructure.Core.Player.Movement.States;
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Player.Animations
{
    [RequireComponent(typeof(NetworkAnimator))]
    [RequireComponent(typeof(PlayerMovement))]
    public class PlayerAnimator : NetworkBehaviour
    {
        [SerializeField] private PlayerMovement _playerMovement;
        [SerializeField] private PlayerInteractions _playerInteractions;
        [SerializeField] private Animator _animator;
        [SerializeField] private NetworkAnimator _networkAnimator;

        /// <summary>
        /// Parameter names are hashed once per instance so the per-frame setters skip string
        /// lookups; each name must match a parameter defined on the Animator controller.
        /// </summary>
        private readonly int
            _speedHash = Animator.StringToHash("Speed");

        private readonly int _verticalSpeedHash = Animator.StringToHash("VerticalSpeed");
        private readonly int _isGroundedHash = Animator.StringToHash("IsGrounded");
        private readonly int _isCrouchingHash = Animator.StringToHash("IsCrouching");
        private readonly int _isZeroGravityHash = Animator.StringToHash("IsZeroGravity");
        private readonly int _jumpHash = Animator.StringToHash("Jump");
        private readonly int _zeroGXHash = Animator.StringToHash("ZeroGX");
        private readonly int _zeroGZHash = Animator.StringToHash("ZeroGZ");
        private readonly int _moveXHash = Animator.StringToHash("MoveX");
        private readonly int _moveZHash = Animator.StringToHash("MoveZ");

        /// <summary>
        /// Assigned only on the local player in Start, so it stays null on other copies;
        /// OnDestroy's null check relies on that.
        /// </summary>
        private PlayerMovementContext _context;
        private float _lastZeroGX;
        /// <summary>
        /// Until the body drifts faster than the dead zone below, the zero-gravity blend aims at
        /// (0, 1), straight ahead.
        /// </summary>
        private float _lastZeroGZ = 1f;

        private void Start()
        {
            // Remote copies do nothing here and rely on NetworkAnimator for their animation state.
            if (!isLocalPlayer)
                return;

            _context = _playerMovement.Context;
            _context.JumpingState.Entered += OnJumpEntered;
            // Entering Idle also clears IsZeroGravity, so the flag drops on that transition as
            // well as on the ZeroGravityState exit.
            _context.IdleState.Entered += OnZeroGravityExited;
            _context.CrouchState.Entered += OnCrouchEntered;
            _context.CrouchState.Exited += OnCrouchExited;
            _context.ZeroGravityState.Entered += OnZeroGravityEntered;
            _context.ZeroGravityState.Exited += OnZeroGravityExited;
        }

        private void Update()
        {
            if (!isLocalPlayer)
                return;

            UpdateContinuousParameters();
        }

        private void UpdateContinuousParameters()
        {
            // Each state branch returns early, so in the wheel and zero-gravity states the ground
            // parameters further down keep their last values.
            if (_context.CurrentState == _context.WheelState)
            {
                // Only forward input counts: input y of 0.5 with Speed 4 gives 2, and any backward
                // input clamps to 0.
                var speed = Mathf.Clamp01(_context.InputSystem.MoveDirection.y) * _context.Speed;
                _animator.SetFloat(_speedHash, speed);
                _animator.SetFloat(_moveZHash, speed, 0.1f, Time.deltaTime);
                _animator.SetFloat(_moveXHash, 0);
                _animator.SetBool(_isGroundedHash, true);
                return;
            }

            if (_context.CurrentState == _context.ZeroGravityState)
            {
                // Velocity is expressed relative to the camera, so the drift direction follows
                // where the player is looking rather than world axes.
                var rel = _context.CameraTransform.InverseTransformDirection(_context.Velocity);
                var x = rel.x;
                var z = rel.z;

                // Below 0.1 on both axes the last direction is kept, so the blend does not snap
                // back while nearly still; (0.3, 0.4) normalises to (0.6, 0.8).
                if (Mathf.Abs(x) > 0.1f || Mathf.Abs(z) > 0.1f)
                {
                    var dir = new Vector2(x, z).normalized;
                    _lastZeroGX = dir.x;
                    _lastZeroGZ = dir.y;
                }

                const float weightlessSmoothTime = 0.3f;

                _animator.SetFloat(_zeroGXHash, _lastZeroGX, weightlessSmoothTime, Time.deltaTime);
                _animator.SetFloat(_zeroGZHash, _lastZeroGZ, weightlessSmoothTime, Time.deltaTime);
                return;
            }

            // Vertical speed reads zero whenever the controller reports grounded.
            var verticalVelocity = _context.CharacterController.isGrounded ? 0f : _context.Velocity.y;

            _animator.SetFloat(_verticalSpeedHash, verticalVelocity);
            _animator.SetBool(_isGroundedHash, _context.CharacterController.isGrounded);

            var horizontalVelocity = new Vector3(_context.Velocity.x, 0f, _context.Velocity.z);
            _animator.SetFloat(_speedHash, horizontalVelocity.magnitude);
            // Converts to the player's own axes: moving along the direction the player faces gives
            // MoveZ equal to the speed and MoveX near 0.
            var localVelocity = transform.InverseTransformDirection(horizontalVelocity);
            _animator.SetFloat(_moveXHash, localVelocity.x, 0.1f, Time.deltaTime);
            _animator.SetFloat(_moveZHash, localVelocity.z, 0.1f, Time.deltaTime);
        }

        private void OnJumpEntered(PlayerMovementContext ctx)
        {
            // The jump trigger goes through NetworkAnimator, which forwards triggers to the other
            // copies of this player; the other parameters are set on the local Animator directly.
            _networkAnimator.SetTrigger(_jumpHash);
        }

        private void OnCrouchEntered(PlayerMovementContext ctx)
        {
            _animator.SetBool(_isCrouchingHash, true);
        }

        private void OnCrouchExited(PlayerMovementContext ctx)
        {
            _animator.SetBool(_isCrouchingHash, false);
        }

        private void OnZeroGravityEntered(PlayerMovementContext ctx)
        {
            _animator.SetBool(_isZeroGravityHash, true);
        }

        private void OnZeroGravityExited(PlayerMovementContext ctx)
        {
            _animator.SetBool(_isZeroGravityHash, false);
        }

        private void OnDestroy()
        {
            // Skips remote copies and any instance whose Start never subscribed.
            if (!isLocalPlayer || _context == null)
                return;

            _context.IdleState.Entered -= OnZeroGravityExited;
            _context.JumpingState.Entered -= OnJumpEntered;
            _context.CrouchState.Entered -= OnCrouchEntered;
            _context.CrouchState.Exited -= OnCrouchExited;
            _context.ZeroGravityState.Entered -= OnZeroGravityEntered;
            _context.ZeroGravityState.Exited -= OnZeroGravityExited;
        }
    }
}
