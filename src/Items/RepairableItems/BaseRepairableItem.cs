/*
 * Shared base for networked objects that accept specific items and are repaired only once. The
 * accepted-item configs decide whether an item can be used here, plus its hint, its hold time and
 * the required icon, all looked up through TryGetItemConfig. On the server, Repair pays the reward
 * through the money service fetched in OnStartServer and sets the synced _isRepaired flag. That
 * flag's hook copies the value into IsRepairedReactive for local listeners.
 */
using System;
using System.Collections.Generic;
using Game.Infrastructure.Core.Interactions.World;
using Game.Infrastructure.Core.Services.Money;
using Game.Infrastructure.Networks;
using Game.Infrastructure.Injection;
using Mirror;
using R3;
using UnityEngine;

namespace Game.Infrastructure.Core.Items.RepairableItems
{
    public abstract class BaseRepairableItem : NetworkBehaviour, IItemReceiver
    {
        [field: SerializeField] public RepairableItemType Type { get; private set; }
        [SerializeField] private int _reward;
        public int Reward => _reward;

        /// <summary>
        /// Lookup table for usable items: the first entry whose AcceptedItem Id matches wins, and
        /// entry 0 also supplies the required-item icon.
        /// </summary>
        [SerializeField] private AcceptedItemConfig[] _acceptedItems;
        [SerializeField] private List<NetworkIdentity> _generationItems;
        
        /// <summary>
        /// Synced to clients; the hook keeps IsRepairedReactive in step with it.
        /// </summary>
        [SyncVar(hook = nameof(OnRepairedStateChanged))]
        protected bool _isRepaired;
        public bool IsRepaired => _isRepaired;

        private readonly ReactiveProperty<bool> _isRepairedReactive = new(false);
        public ReadOnlyReactiveProperty<bool> IsRepairedReactive => _isRepairedReactive;
        
        /// <summary>
        /// Stays -1 until SetRepairInProgress stores an item id; subclasses react to changes
        /// through OnRepairInProgressChanged.
        /// </summary>
        [SyncVar(hook = nameof(OnRepairInProgressChanged))]
        protected int _inProgressItemId = -1;

        private IMoneyService _moneyService;

        /// <summary>
        /// Returns false once repaired or for a null item; otherwise it is true only if some
        /// accepted config matches the item's Id.
        /// </summary>
        public bool CanUseItem(ItemData itemData)
        {
            if (IsRepaired || itemData == null) return false;
            return TryGetItemConfig(itemData.Id, out _);
        }

        public string GetUseHint(ItemData itemData)
        {
            if (itemData != null && TryGetItemConfig(itemData.Id, out var config)) return config.UseHint;
            return string.Empty;
        }
        
        public virtual float GetUseHoldTime(ItemData itemData)
        {
            if (itemData != null && TryGetItemConfig(itemData.Id, out var config)) return config.HoldTime;
            return 0;
        }
        
        public Sprite GetRequiredItemIcon()
        {
            if (IsRepaired || _acceptedItems == null || _acceptedItems.Length == 0) return null;
            var acceptedItem = _acceptedItems[0].AcceptedItem;
            return acceptedItem != null ? acceptedItem.RepairableIcon : null;
        }

        [Server]
        public virtual void Repair()
        {
            if (IsRepaired) return;
            ApplyReward();
        }

        [Server]
        public void GenerateItems(List<Transform> itemAnchors)
        {
            // Picks a random starting anchor, then takes anchors round-robin. With 3 anchors and
            // start 2, items go to anchors 2, 0, 1, 2 and so on. The anchor list must be non-empty
            // whenever there are items to spawn.
            int startIndex = new System.Random().Next(0, itemAnchors.Count);
            var manager = NetworkManager.singleton as GameNetworkManager;
            foreach (var networkItem in _generationItems)
            {                
                var point = itemAnchors[startIndex++ % itemAnchors.Count];
                var spawnedItem = Instantiate(networkItem, point.position, point.rotation);
                // Moves the copy into the anchor's scene before it is spawned on the network.
                manager.MoveObjectToScene(spawnedItem, point.gameObject.scene.name, true);
                NetworkServer.Spawn(spawnedItem.gameObject);
            }
        }

        [Server]
        public void SetRepairInProgress(int itemId)
        {
            if (IsRepaired) return;
            _inProgressItemId = itemId;
        }

        public override void OnStartServer()
        {
            _moneyService = ServiceLocator.G.Get<IMoneyService>();
        }

        protected void ApplyReward()
        {
            if (IsRepaired) return;

            _moneyService.AddMoney(_reward);
            _isRepaired = true;
        }

        protected virtual void OnRepairedStateChanged(bool oldState, bool newState)
        {
            _isRepairedReactive.Value = newState;
        }
        
        protected virtual void OnRepairInProgressChanged(int oldId, int newId) { }

        private bool TryGetItemConfig(int itemId, out AcceptedItemConfig config)
        {
            foreach (var c in _acceptedItems)
            {
                if (c.AcceptedItem != null && c.AcceptedItem.Id == itemId)
                {
                    config = c;
                    return true;
                }
            }
            config = default;
            return false;
        }
    }
}
