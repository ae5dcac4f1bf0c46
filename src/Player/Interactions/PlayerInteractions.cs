/*
 * Runs the interaction hold for the local player only. Each Update raycasts from the camera to
 * find a target, publishes its hint, and advances the hold while the same target stays in view.
 * Pressing Interact starts a hold on the current target and releasing it drops the hold. When the
 * hold finishes, a command asks the server to call Interact with this player. Hint and progress
 * are reactive properties for UI to observe.
 */
using Game.Infrastructure.Core.Input;
using Game.Infrastructure.Core.Interactions;
using Mirror;
using R3;
using UnityEngine;

namespace Game.Infrastructure.Core.Player.Interactions
{
    /// <summary>
    /// The local player aims from its camera at an IInteractable in reach. Holding Interact for
    /// the target's HoldTime makes the server call its Interact; releasing it, looking away or
    /// spectating drops the hold.
    /// </summary>
    public class PlayerInteractions : NetworkBehaviour
    {
        [SerializeField] private Transform _playerCamera;
        [SerializeField] private float _interactRange = 3f;
        /// <summary>
        /// ~0 sets every bit, so by default the ray hits all layers.
        /// </summary>
        [SerializeField] private LayerMask _interactMask = ~0;

        /// <summary>
        /// An empty string means no target, so observers see the hint cleared on every frame
        /// nothing is aimed at.
        /// </summary>
        private readonly ReactiveProperty<string> _currentHint = new(string.Empty);
        private readonly ReactiveProperty<float> _holdProgress = new(0f);

        private IInputSystem _inputSystem;
        private SteamPlayer _steamPlayer;
        private IInteractable _target;
        private IInteractable _holdTarget;
        private float _holdTime;
        private bool _spectating;

        public ReadOnlyReactiveProperty<string> CurrentHint => _currentHint;
        public ReadOnlyReactiveProperty<float> HoldProgress => _holdProgress;

        private void Awake() =>
            _steamPlayer = GetComponent<SteamPlayer>();

        public override void OnStartLocalPlayer()
        {
            _inputSystem = ServiceLocator.G.Get<IInputSystem>();
            _inputSystem.PlayerInteractStarted += OnInteractStarted;
            _inputSystem.PlayerInteractCanceled += DropHold;
            _steamPlayer.SpectatingChanged += OnSpectatingChanged;
        }

        public override void OnStopLocalPlayer()
        {
            if (_inputSystem != null)
            {
                _inputSystem.PlayerInteractStarted -= OnInteractStarted;
                _inputSystem.PlayerInteractCanceled -= DropHold;
            }

            _steamPlayer.SpectatingChanged -= OnSpectatingChanged;
        }

        private void Update()
        {
            if (!isLocalPlayer)
                return;

            // Spectating clears the target, which in turn drops any hold because it no longer
            // matches.
            _target = _spectating ? null : FindTarget();
            _currentHint.Value = _target != null ? _target.GetHint() : string.Empty;

            if (_holdTarget == null)
                return;

            // Looking away for even one frame discards all progress; a new press is needed to
            // start again.
            if (_target != _holdTarget)
            {
                DropHold();
                return;
            }

            _holdTime += Time.deltaTime;
            // Example: with HoldTime 2 and 0.5 seconds held, progress is 0.25. The clamp caps it
            // at 1 on the completing frame.
            _holdProgress.Value = Mathf.Clamp01(_holdTime / _holdTarget.HoldTime);

            if (_holdTime >= _holdTarget.HoldTime)
                Complete();
        }

        private void OnInteractStarted()
        {
            if (_target == null)
                return;

            _holdTarget = _target;
            _holdTime = 0f;

            // A zero or negative HoldTime completes on the press itself, so Update never divides
            // by it.
            if (_holdTarget.HoldTime <= 0f)
                Complete();
        }

        private void Complete()
        {
            // Only the GameObject is sent, and the server looks up its IInteractable again.
            CmdInteract(_holdTarget.GameObject);
            DropHold();
        }

        private void DropHold()
        {
            _holdTarget = null;
            _holdTime = 0f;
            _holdProgress.Value = 0f;
        }

        private void OnSpectatingChanged(bool spectating)
        {
            _spectating = spectating;
            DropHold();
        }

        private IInteractable FindTarget()
        {
            if (!gameObject.scene.GetPhysicsScene().Raycast(
                    _playerCamera.position,
                    _playerCamera.forward,
                    out RaycastHit hit,
                    _interactRange,
                    _interactMask))
                return null;

            // Searching parents lets a child collider stand for an interactable on an ancestor.
            return hit.collider.GetComponentInParent<IInteractable>();
        }

        [Command]
        private void CmdInteract(GameObject target)
        {
            // Null targets or targets without an IInteractable on the server are ignored.
            if (target != null && target.TryGetComponent(out IInteractable interactable))
                interactable.Interact(_steamPlayer);
        }
    }
}
