/*
 * Tracks the money quota on the server and mirrors the quota number and remaining days to clients.
 * Each time the network manager reports the game stopped, a day passes. When the days run out,
 * Deposit takes all money and either advances to the next quota, turning surplus into tickets, or
 * runs a loss sequence that kills all players and wipes the saves. The component's serialized
 * fields are written to a JSON file when the server stops and are read back in Initialize. Server
 * events fire on the server, and the Client events reach clients through RPCs.
 */
using System;
using System.IO;
using Cysharp.Threading.Tasks;
using Game.Infrastructure.Core.Services.GamePlayers;
using Game.Infrastructure.Core.Services.Money;
using Game.Infrastructure.Injection.ServiceLocator;
using Game.Infrastructure.Networks;
using Game.Infrastructure.Utils;
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Quota
{
    [Serializable]
    public class QuotaService : NetworkBehaviour, IQuotaService, IService
    {
        [SerializeField] private QuotasConfig _config;
        /// <summary>
        /// SerializeField keeps these two in the JsonUtility save; HideInInspector keeps them out
        /// of the inspector.
        /// </summary>
        [SyncVar, SerializeField, HideInInspector] private int _quotaNumber;
        [SyncVar, SerializeField, HideInInspector] private int _remainingDays;
        
        private const string FileName = "quota_save.json";
        private const string SavePath = "Saves";
        
        /// <summary>
        /// This flag is not serialized, so it is never saved. ClearSave turns it off so that
        /// stopping the server after a loss does not write the quota file back.
        /// </summary>
        private bool _needSave = true;
        
        public event Action NewQuota;
        public event Action ClientNewQuota;
        public event Action Expired;
        public event Action ClientExpired;
        public event Action Lose;
        public event Action ClientLose;
        public event Action<int> DayPassed;
        public event Action Done;
        public int QuotaNumber => _quotaNumber;
        public int CurrentQuota => _config.GetQuota(_quotaNumber);
        public int RemainingDays => _remainingDays;

        [Server]
        public void Initialize()
        {
            // These defaults stay in place when no save file exists.
            _quotaNumber = 0;
            _remainingDays = _config.Days;

            // FromJsonOverwrite overwrites every serialized field, the config reference included,
            // so the inspector's config is held aside and put back after loading.
            QuotasConfig cache = _config;
            
            Load();
            
            _config = cache;
            
            this.Log($"Quota initialized, current: {{ number: {_quotaNumber}, quota: {CurrentQuota}, remaining: {_remainingDays} }}");
        }

        [Server]
        public void Save()
        {
            string path = Path.Combine(Application.persistentDataPath, SavePath, FileName);
            string dir = Path.GetDirectoryName(path);

            if (dir is not null && Directory.Exists(dir) == false)
            {
                Directory.CreateDirectory(dir);
            }

            // JsonUtility writes this component's serialized fields: the config reference, the
            // quota number and the remaining days. Events and _needSave are left out.
            string json = JsonUtility.ToJson(this);
            
            File.WriteAllText(path, json);
        }

        [Server]
        private void Load()
        {
            string path = Path.Combine(Application.persistentDataPath, SavePath, FileName);

            if (File.Exists(path) == false) 
                return;

            string json = File.ReadAllText(path);
            JsonUtility.FromJsonOverwrite(json, this);
        }

        [Server]
        private void ClearSave()
        {
            _needSave = false;
            
            string quotaPath = Path.Combine(Application.persistentDataPath, SavePath, FileName);

            if (File.Exists(quotaPath))
                File.Delete(quotaPath);
            
            // The money save and every file in Saves whose name starts with player_ are deleted
            // too, so a loss leaves no saved progress behind.
            ServiceLocator.G.Get<IMoneyService>().ClearSave();
            
            string playerSavesPath = Path.Combine(Application.persistentDataPath, SavePath);
            if (Directory.Exists(playerSavesPath))
            {
                foreach (var file in Directory.GetFiles(playerSavesPath, "player_*"))
                {
                    File.Delete(file);
                }
            }
        }
        
        public override void OnStartServer()
        {
            ((GameNetworkManager)NetworkManager.singleton).ServerGameStateChanged += OnGameStateChanged;
        }

        public override void OnStopServer()
        {
            if (_needSave)
                Save();
            
            ((GameNetworkManager)NetworkManager.singleton).ServerGameStateChanged -= OnGameStateChanged;
        }

        [Server]
        public async void Deposit()
        {
            // Deposit is async void, so exceptions cannot reach the caller; the catch logs them
            // instead.
            try
            {
                IMoneyService moneyService = ServiceLocator.G.Get<IMoneyService>();
                
                int depositedMoney = moneyService.RemoveMoney();
                
                // On a shortfall the quota number and remaining days stay unchanged. The two
                // configured delays space out the expired warning, the deaths with the save wipe,
                // and the final loss events.
                if (depositedMoney < CurrentQuota)
                {
                    Expired?.Invoke();
                    RpcClientExpired();

                    await UniTask.Delay(TimeSpan.FromSeconds(_config.DepositLoseDelay));

                    ServiceLocator.G.Get<IPlayersLiveController>().KillAll();
                    
                    ClearSave();

                    await UniTask.Delay(TimeSpan.FromSeconds(_config.AfterDeathDelay));
                    
                    Lose?.Invoke();
                    RpcClientLose();
                    
                    this.Log($"Quota expired, current: {{ number: {_quotaNumber}, quota: {CurrentQuota}, remaining: {_remainingDays} }}");
                }
                else
                {
                    Done?.Invoke();
                    
                    // Example: 230 deposited, quota 100, 50 dollars per ticket gives surplus 130,
                    // which makes 2 tickets and puts 30 back as money.
                    int surplus = depositedMoney - CurrentQuota;
                    
                    // A surplus of zero is an exact payment with nothing to convert, and the
                    // DollarsPerTicket check keeps the division and modulo off zero.
                    if (surplus > 0 && _config.DollarsPerTicket > 0)
                    {
                        int tickets = surplus / _config.DollarsPerTicket;
                        int remainder = surplus % _config.DollarsPerTicket;

                        if (tickets > 0)
                        {
                            moneyService.AddTickets(tickets);
                            this.Log($"Generated {tickets} tickets from surplus of {surplus}");
                        }

                        if (remainder > 0)
                        {
                            moneyService.AddMoney(remainder);
                            this.Log($"Returned {remainder} money back to balance.");
                        }
                    }
                    
                    // A passed quota moves to the next quota number and restores the full day
                    // count.
                    _quotaNumber++;
                    _remainingDays = _config.Days;
                    
                    NewQuota?.Invoke();
                    
                    RpcClientNewQuota();
                    
                    this.Log($"Quota updated, current: {{ number: {_quotaNumber}, quota: {CurrentQuota}, remaining: {_remainingDays} }}");
                }
            }
            catch (Exception exception)
            {
                this.LogError("Error with quota deposit: ", exception);
            }
        }

        [Server]
        public void PassDay()
        {
            // Example: with 3 days, three stopped games leave 2, then 1, then 0, and the third
            // triggers Deposit. Deposit is not awaited, so PassDay returns before the loss delays
            // end.
            _remainingDays--;
            
            DayPassed?.Invoke(_remainingDays);
            
            this.Log($"Day passed, current: {{ number: {_quotaNumber}, quota: {CurrentQuota}, remaining: {_remainingDays} }}");
            
            if (_remainingDays <= 0)
            {
                Deposit();
            }
        }

        [Server]
        private void OnGameStateChanged(bool started)
        {
            // Only the switch to not started counts as a day; a start event does nothing.
            if (started == false)
            {
                PassDay();
            }
        }

        /// <summary>
        /// The server events above fire on the server instance. These RPCs raise the client events
        /// on every connected client, the host's included.
        /// </summary>
        [ClientRpc]
        private void RpcClientLose() => 
            ClientLose?.Invoke();

        [ClientRpc]
        private void RpcClientNewQuota() => 
            ClientNewQuota?.Invoke();

        [ClientRpc]
        private void RpcClientExpired() => 
            ClientExpired?.Invoke();
    }
}
