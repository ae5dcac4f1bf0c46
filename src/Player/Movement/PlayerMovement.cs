/*
 * Moves the local player through a CharacterController using a state machine held in
 * PlayerMovementContext. Awake copies the tuning values into the context. OnStartLocalPlayer binds
 * input events to the context's flags. Each frame, Update probes for an active gravity zone and
 * then ticks the current state. When the player starts or stops spectating, velocity is cleared,
 * the state is reset to idle and the component is turned off or on. TargetTeleport moves the body
 * on the owner's client.
 */
using Game.Infrastructure.Core.Input;
using Game.Infrastructure.Core.Player.Movement.States;
using Game.Infrastructure.Core.Space;
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Player.Movement
{
    /// <summary>
    /// Local-player movement through a CharacterController, driven by the movement states.
    /// Outside every enabled GravityZone the player floats.
    /// </summary>
    [RequireComponent(typeof(CharacterController))]
    public class PlayerMovement : NetworkBehaviour
    {
        [SerializeField] private CharacterController _characterController;
        [SerializeField] private Transform _cameraTransform;
        [SerializeField] private SteamPlayer _steamPlayer;
        [SerializeField] private float _walkSpeed = 3f;
        [SerializeField] private float _runSpeed = 6f;
        [SerializeField] private float _crouchSpeed = 1.5f;
        [SerializeField] private float _jumpSpeed = 5f;
        [SerializeField] private float _gravity = 9.81f;
        [SerializeField] private float _zeroGravityAcceleration = 4f;
        [SerializeField] private float _zeroGravityDrag = 0.5f;
        /// <summary>
        /// Radius of the sphere around the player's pivot that looks for gravity zones.
        /// </summary>
        [SerializeField] private float _gravityProbeRadius = 0.5f;

        [field: SerializeField] public Transform AttachPoint { get; private set; }

        private IInputSystem _inputSystem;

        public PlayerMovementContext Context { get; private set; }

        private void Awake()
        {
            // The tuning is copied once here, so inspector changes made later do not reach the
            // context.
            Context = new PlayerMovementContext(_characterController, transform, _cameraTransform)
            {
                WalkSpeed = _walkSpeed,
                RunSpeed = _runSpeed,
                CrouchSpeed = _crouchSpeed,
                JumpSpeed = _jumpSpeed,
                Gravity = _gravity,
                ZeroGravityAcceleration = _zeroGravityAcceleration,
                ZeroGravityDrag = _zeroGravityDrag
            };
        }

        public override void OnStartLocalPlayer()
        {
            _inputSystem = ServiceLocator.G.Get<IInputSystem>();
            // The states read input through the context, so this must be set before the first
            // Tick; Update waits for _inputSystem.
            Context.InputSystem = _inputSystem;

            _inputSystem.PlayerJumpPerformed += OnJump;
            _inputSystem.PlayerRunStarted += OnRunStarted;
            _inputSystem.PlayerRunFinished += OnRunFinished;
            _inputSystem.PlayerCrouchStarted += OnCrouchStarted;
            _inputSystem.PlayerCrouchFinished += OnCrouchFinished;

            _steamPlayer.SpectatingChanged += OnSpectatingChanged;
        }

        private void Update()
        {
            // Only the local player, after it is set up, ever ticks; other copies of the player
            // are never moved here.
            if (!isLocalPlayer || _inputSystem == null)
                return;

            // Set before the tick, so every state decides with this frame's gravity.
            Context.HasGravity = IsInGravityZone();
            Context.Tick(Time.deltaTime);
        }

        private bool IsInGravityZone()
        {
            // Triggers are included; a zone counts only if its component is active and its own
            // Enabled flag is set.
            var hits = Physics.OverlapSphere(transform.position, _gravityProbeRadius, Physics.AllLayers, QueryTriggerInteraction.Collide);
            foreach (var hit in hits)
            {
                if (hit.TryGetComponent(out GravityZone zone) && zone.isActiveAndEnabled && zone.Enabled)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Puts the owner's player at a position, e.g. back at the ship when revived.
        /// </summary>
        [TargetRpc]
        public void TargetTeleport(Vector3 position)
        {
            // The controller is turned off during the move so it cannot reposition the body, then
            // its previous enabled state is restored.
            bool controllerEnabled = _characterController.enabled;
            _characterController.enabled = false;
            transform.position = position;
            _characterController.enabled = controllerEnabled;
            // Cleared so a fall or jump speed does not carry over to the new spot.
            Context.Velocity = Vector3.zero;
        }

        private void OnSpectatingChanged(bool isSpectating)
        {
            Context.Velocity = Vector3.zero;
            Context.SetState(Context.IdleState);
            // Turning the component off stops Update, so the state machine does not tick while
            // spectating.
            enabled = !isSpectating;
        }

        private void OnJump() => Context.JumpRequested = true;
        private void OnRunStarted() => Context.RunHeld = true;
        private void OnRunFinished() => Context.RunHeld = false;
        private void OnCrouchStarted() => Context.CrouchHeld = true;
        private void OnCrouchFinished() => Context.CrouchHeld = false;

        private void OnDestroy()
        {
            // _inputSystem is set only for the local player, so other copies, which never
            // subscribed, skip the unsubscribing; _steamPlayer is unsubscribed here too.
            if (_inputSystem == null)
                return;

            _steamPlayer.SpectatingChanged -= OnSpectatingChanged;
            _inputSystem.PlayerJumpPerformed -= OnJump;
            _inputSystem.PlayerRunStarted -= OnRunStarted;
            _inputSystem.PlayerRunFinished -= OnRunFinished;
            _inputSystem.PlayerCrouchStarted -= OnCrouchStarted;
            _inputSystem.PlayerCrouchFinished -= OnCrouchFinished;
        }
    }
}
