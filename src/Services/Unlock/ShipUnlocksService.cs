/*
 * Tracks which ship items are unlocked as a set of integer ids that the server syncs to clients,
 * and keeps that set in a JSON save file. When the server starts, it hooks Save to the network
 * manager's Disconnected event, reads the file into a small data object and unlocks each stored
 * id. Save copies the current set back into that object before writing it. Clients raise
 * OnItemUnlocked for each id the set reports as added, and IsUnlocked checks whether an id is in
 * the set.
 */
using System.Collections.Generic;
using System.IO;
using Game.Infrastructure.Injection.ServiceLocator;
using Game.Infrastructure.Networks;
using Game.Infrastructure.Utils;
using Mirror;
using R3;
using UnityEngine;

namespace Game.Infrastructure.Core.Services.Unlock
{
    public class ShipUnlocksService : NetworkBehaviour, IUnlocksService, IService
    {
        private const string FileName = "ship_unlocks_save.json";
        private const string SavePath = "Saves";
        
        private readonly SyncHashSet<int> _unlockedIds = new();

        private readonly Subject<int> _onItemUnlocked = new();

        public Observable<int> OnItemUnlocked => _onItemUnlocked;
        
        private ShipUnlockData _shipUnlockData = new();

        public override void OnStartClient()
        {
            // Only ids added after this point raise the event; ids that were already synced when
            // the client starts are not announced.
            _unlockedIds.OnAdd += OnItemAdded;
        }

        public override void OnStartServer()
        {
            ((GameNetworkManager)NetworkManager.singleton).Disconnected += Save;
            // Load must run before the loop, so that the ids read from the file are replayed
            // through Unlock into the synced set.
            Load();

            foreach (int id in _shipUnlockData.UnlocksIds)
            {
                Unlock(id);
            }
        }

        [Server]
        public void Unlock(int id)
        {
            // Add returns false for an id already in the set, so a repeat unlock logs nothing and
            // adds no new entry.
            if (_unlockedIds.Add(id))
            {
                this.Log($"Unlocked new static item with ID: {id}");
            }
        }

        [Server]
        public void Save()
        {
            string path = Path.Combine(Application.persistentDataPath, SavePath, FileName);
            string directory = Path.GetDirectoryName(path);
            
            if (directory != null && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // The list is cleared and refilled from the synced set, so the file ends up matching
            // the set exactly.
            _shipUnlockData.UnlocksIds.Clear();
            foreach (int id in _unlockedIds)
            {
                _shipUnlockData.UnlocksIds.Add(id);
            }
            
            string json = JsonUtility.ToJson(_shipUnlockData);

            File.WriteAllText(path, json);
        }

        [Server]
        private void Load()
        {
            string path = Path.Combine(Application.persistentDataPath, SavePath, FileName);
            if (File.Exists(path))
            {
                string json = File.ReadAllText(path);
                // A blank file, such as one from an interrupted write, reads as no unlocks.
                _shipUnlockData = JsonUtility.FromJson<ShipUnlockData>(json) ?? new ShipUnlockData();
            }
        }

        public bool IsUnlocked(int id)
        {
            return _unlockedIds.Contains(id);
        }
        
        private void OnItemAdded(int id)
        {
            // Passes the id on to OnItemUnlocked subscribers; the subject is disposed in
            // OnDestroy.
            _onItemUnlocked.OnNext(id);
        }

        public override void OnStopServer()
        {
            ((GameNetworkManager)NetworkManager.singleton).Disconnected -= Save;
        }

        public override void OnStopClient()
        {
            _unlockedIds.OnAdd -= OnItemAdded;
        }
        
        private void OnDestroy()
        {
            _onItemUnlocked.Dispose();
        }

        /// <summary>
        /// This wrapper exists because JsonUtility cannot serialize a bare list as the top-level
        /// object.
        /// </summary>
        [System.Serializable]
        private class ShipUnlockData
        {
            public List<int> UnlocksIds = new();
        }
    }
}
