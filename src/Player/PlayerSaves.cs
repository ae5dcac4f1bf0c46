/*
 * Builds and restores one player's save on the server. GetData packs the Steam id and the current
 * inventory slots into a PlayerData. Load fetches that player's JSON save from the network manager
 * by Steam id and feeds its slots into the inventory. Load relies on Awake having cached the
 * inventory and Steam components first.
 */
using System;
using System.Collections.Generic;
using Game.Infrastructure.Core.Player.Inventory;
using Game.Infrastructure.Networks;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;

namespace Game.Infrastructure.Core.Player
{
    public class PlayerSaves : NetworkBehaviour
    {
        [SyncVar] private string _data;
        
        public string Data => _data;
        
        private SteamPlayer _steamPlayer;
        private PlayerInventory _inventory;

        private bool _loaded;

        private void Awake()
        {
            _inventory = GetComponent<PlayerInventory>();
            _steamPlayer = GetComponent<SteamPlayer>();
        }

        [Server]
        public PlayerData GetData()
        {
            return new PlayerData()
            {
                SteamId = GetComponent<SteamPlayer>().SteamId,
                InventorySlots = _inventory.Slots
            };
        }

        [Server]
        public void Load()
        {
            // Load runs at most once per instance. The flag is set before reading, so an empty or
            // unreadable save still counts as loaded.
            if (_loaded)
                return;
            
            _loaded = true;
            
            PlayerData playerData = JsonConvert.DeserializeObject<PlayerData>(((GameNetworkManager)NetworkManager.singleton).GetSave(_steamPlayer.SteamId));

            if (playerData == null)
                return;
            
            _inventory.Initialize(playerData.InventorySlots);
        }

        [Serializable]
        public class PlayerData
        {
            public string SteamId;
            public List<ItemSlot> InventorySlots = new();
        }
    }
}
