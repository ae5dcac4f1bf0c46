using System.Collections.Generic;
using Game.Infrastructure.Core.Interactions.World;
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Items
{
    /// <summary>
    /// Takes one of the listed items while empty and holds it at the anchor; it is empty again
    /// once that item is gone (picked up or destroyed).
    /// </summary>
    public class ItemReceptacle : NetworkBehaviour, IItemReceptacle
    {
        [SerializeField] private List<ItemData> _acceptedItems = new List<ItemData>();
        [SerializeField] private Transform _anchor;

        [SyncVar] private bool _occupied;

        public bool CanAcceptItem(int id, byte[] state)
        {
            return !_occupied && _acceptedItems.Exists(i => i != null && i.Id == id);
        }

        [Server]
        public bool TryInsertItem(GameObject item, byte[] state)
        {
            if (!item.TryGetComponent(out WorldItem worldItem) || !CanAcceptItem(worldItem.ItemData.Id, state))
                return false;

            if (item.TryGetComponent(out Rigidbody body))
            {
                body.isKinematic = true;
                body.useGravity = false;
            }

            item.transform.position = _anchor.position;
            item.transform.rotation = _anchor.rotation;

            worldItem.Destroyed += OnHeldDestroyed;
            _occupied = true;
            return true;
        }

        private void OnHeldDestroyed(WorldItem item)
        {
            item.Destroyed -= OnHeldDestroyed;
            _occupied = false;
        }
    }
}
