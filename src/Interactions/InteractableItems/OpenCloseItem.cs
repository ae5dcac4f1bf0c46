/*
 * Base for networked objects that toggle open and closed on interaction. The server flips a synced
 * flag. Mirror's hook then plays the matching animator trigger, and subclasses extend that hook
 * and supply the name shown in the hint.
 */
using Game.Infrastructure.Core.Player;
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Interactions.InteractableItems
{
    public abstract class OpenCloseItem : NetworkBehaviour, IInteractable
    {
        [SerializeField] protected Animator _animator;
        [SerializeField] protected AudioSource _audioSource;
        [SerializeField] protected float _holdTime = 1f;

        /// <summary>
        /// Only the server writes this value; the hook is the single place where animation reacts
        /// to a change.
        /// </summary>
        [SyncVar(hook = nameof(OnChangeState))] private bool _isOpen;

        protected abstract string ItemName { get; }
        public bool IsUsable => true;
        public GameObject GameObject => gameObject;
        public float HoldTime => _holdTime;

        [Server]
        public void Interact(SteamPlayer player)
        {
            // Toggling rather than setting means repeated interactions alternate open, closed,
            // open.
            _isOpen = !_isOpen;
        }

        protected virtual void OnChangeState(bool oldState, bool newState)
        {
            string trigger = newState == true ? "ToOpen" : "ToClose";

            _animator.SetTrigger(trigger);
        }

        /// <summary>
        /// Reads the locally synced flag, so the hint names the action that the next interaction
        /// would perform.
        /// </summary>
        public string GetHint()
        {
            if (_isOpen == false)
                return "Open " + ItemName;
            else
                return "Close " + ItemName;
        }
    }
}
