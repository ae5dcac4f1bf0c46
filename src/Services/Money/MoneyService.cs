/*
 * Holds the server's money and ticket counts in SyncVars, passes them to clients through hooks
 * into R3 reactive properties, and stores them as JSON under the persistent data path. When the
 * server starts, it reads the save file over this object's serialized fields and seeds the
 * reactive properties from the loaded values. When the server stops, it writes the fields back
 * unless ClearSave has turned saving off. The add and decrease methods change only the SyncVars,
 * and the hooks then update the reactive properties. NewMoney keeps the signed size of the last
 * money add or decrease.
 */
using System;
using System.IO;
using Game.Infrastructure.Injection.ServiceLocator;
using Game.Infrastructure.Utils;
using Mirror;
using R3;
using UnityEngine;

namespace Game.Infrastructure.Core.Services.Money
{
    [Serializable]
    public class MoneyService : NetworkBehaviour, IMoneyService, IService
    {
        /// <summary>
        /// SerializeField lets JsonUtility write and read this private field with the save file,
        /// and HideInInspector keeps it out of the inspector.
        /// </summary>
        [SyncVar(hook = nameof(OnMoneyChanged))] [SerializeField] [HideInInspector]
        private int _syncedMoney;
        
        [SyncVar(hook = nameof(OnTicketsChanged))] [SerializeField] [HideInInspector]
        private int _syncedTickets = 3;

        private readonly ReactiveProperty<int> _money = new();
        private readonly ReactiveProperty<int> _tickets = new();

        public int NewMoney { get; private set; }
        
        public ReadOnlyReactiveProperty<int> Money => _money;
        public ReadOnlyReactiveProperty<int> Tickets => _tickets;

        /// <summary>
        /// ClearSave sets this to false so that the Save on server stop does not write the deleted
        /// file again.
        /// </summary>
        private bool _needSave = true;
        
        private const string FileName = "money_save.json";
        private const string SavePath = "Saves";

        public override void OnStartServer()
        {
            Load();
            
            // The properties are seeded from the loaded fields so that they start with the saved
            // values.
            _money.Value = _syncedMoney;
            _tickets.Value = _syncedTickets;
        }

        public override void OnStopServer()
        {
            Save();
        }

        [Server]
        public void ClearSave()
        {
            _needSave = false;

            string path = Path.Combine(Application.persistentDataPath, SavePath, FileName);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        [Server]
        public void Save()
        {
            if (!_needSave)
                return;
            
            string path = Path.Combine(Application.persistentDataPath, SavePath, FileName);
            string directory = Path.GetDirectoryName(path);

            if (directory != null && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // ToJson writes this object's serialized fields, which here are the two SyncVar
            // counts; NewMoney and _needSave are not included.
            string json = JsonUtility.ToJson(this);

            File.WriteAllText(path, json);
        }

        [Server]
        private void Load()
        {
            string path = Path.Combine(Application.persistentDataPath, SavePath, FileName);
            if (File.Exists(path))
            {
                string json = File.ReadAllText(path);
                // FromJsonOverwrite writes the saved values into the fields of this existing
                // component in place instead of creating a new object.
                JsonUtility.FromJsonOverwrite(json, this);
            }
            else
            {
                _syncedTickets = 3;
            }
        }

        [Server]
        public void AddMoney(int amount)
        {
            // Zero and negative amounts are ignored and leave NewMoney unchanged.
            if (amount <= 0) 
                return;

            NewMoney = amount;
            
            _syncedMoney += amount;
            
            this.Log($"Added {amount} money. Full: {_syncedMoney}");
        }

        [Server]
        public bool TryDecreaseMoney(int amount)
        {
            // A negative amount fails; zero succeeds, leaves the total as it is and sets NewMoney
            // to 0.
            if (amount < 0)
                return false;
            
            if (_syncedMoney >= amount)
            {
                // For example, with 50 money a decrease of 20 sets NewMoney to -20 and leaves 30.
                NewMoney = -amount;
                
                _syncedMoney -= amount;
                
                this.Log($"Decrease {amount} money. Full: {_syncedMoney}");
                return true;
            }
            
            this.Log("No money");
            return false;
        }

        [Server]
        public void AddTickets(int amount)
        {
            if (amount <= 0) 
                return;
            
            _syncedTickets += amount;
            
            this.Log($"Added {amount} tickets. Full: {_syncedTickets}");
        }

        [Server]
        public bool TryDecreaseTickets(int amount)
        {
            if (amount < 0)
                return false;
            
            if (_syncedTickets >= amount)
            {
                _syncedTickets -= amount;
                
                this.Log($"Decrease {amount} tickets. Full: {_syncedTickets}");
                return true;
            }
            
            this.Log("No tickets");
            return false;
        }

        /// <summary>
        /// Takes the whole balance and returns it: with 120 stored, it returns 120 and leaves 0.
        /// NewMoney is not updated.
        /// </summary>
        public int RemoveMoney()
        {
            int money = _syncedMoney;
            
            _syncedMoney = 0;
            
            this.Log($"Removed all money: {money}");
            return money;
        }

        /// <summary>
        /// The SyncVar hooks copy each new value into the reactive properties that subscribers
        /// watch.
        /// </summary>
        private void OnMoneyChanged(int oldValue, int newValue) => _money.Value = newValue;
        private void OnTicketsChanged(int oldValue, int newValue) => _tickets.Value = newValue;
    }
}
