/*
 * Dispenses a WorldItem at a spawn point when interacted with, allowing only one dispensed item to
 * exist at a time. Interact creates and network-spawns the item and plays the "Open" animation.
 * The item's Destroyed event then clears the reference and plays "Close", which makes the spawner
 * usable again.
 */
using Game.Infrastructure.Core.Interactions.World;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Networks;
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Interactions.InteractableItems
{
    public class InteractItemSpawner : MonoBehaviour, IInteractable
    {
        [SerializeField] float _holdTime = 1f;
        [SerializeField] private WorldItem _item;

        /// <summary>
        /// With _amount 2, two dispenses succeed and the third returns early; -1 skips the count
        /// entirely.
        /// </summary>
        [Tooltip("-1 for infinity")]
        [SerializeField] private int _amount;

        [SerializeField] private Transform _spawnPoint;
        [SerializeField] private Animator _animator;

        /// <summary>
        /// False while a dispensed item still exists, matching the early return in Interact.
        /// </summary>
        public bool IsUsable => _worldItem == null;
        private WorldItem _worldItem;

        public GameObject GameObject => gameObject;
        public float HoldTime => _holdTime;

        public void Interact(SteamPlayer player)
        {
            if (_worldItem != null)
                return;

            if (_amount != -1)
            {
                if (_amount == 0)
                    return;

                _amount--;
            }

            WorldItem worldItem = Instantiate(_item, _spawnPoint.position, _spawnPoint.rotation);
            (NetworkManager.singleton as GameNetworkManager).MoveObjectToScene(worldItem.netIdentity, gameObject.scene.name, true);
            _worldItem = worldItem;

            _worldItem.Destroyed += OnObjectDestroyed;
            _animator.Play("Open");

            NetworkServer.Spawn(worldItem.gameObject);
        }



        private void OnObjectDestroyed(WorldItem obj)
        {
            // Unsubscribing before clearing the reference leaves no handler attached to the
            // destroyed item.
            _worldItem.Destroyed -= OnObjectDestroyed;
            _animator.Play("Close");
            _worldItem = null;
        }

        public string GetHint() => "Dispense";
    }
}
