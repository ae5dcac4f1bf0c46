/*
 * Runs a networked ship on the Mirror server: it flies players out to start a game and brings them
 * back to end it. Mirror client RPCs replay the audio, warp effect and static events on every
 * client. Toggle picks Fly or Return depending on whether the game has started. Return counts
 * down, closes the doors and kills players tracked as outside by the trigger callbacks. It then
 * destroys world items left outside, saves, flies and stops the game. Items inside the ship are
 * saved as JSON under the persistent data path and respawned once when the server starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using Game.Infrastructure.Core.Interactions.World;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Core.Quota;
using Game.Infrastructure.Core.Services.GamePlayers;
using Game.Infrastructure.Core.Services.Money;
using Game.Infrastructure.Core.Ship.Shelf;
using Game.Infrastructure.Core.Views;
using Game.Infrastructure.Injection;
using Game.Infrastructure.Networks;
using Game.Infrastructure.Utils;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;

namespace Game.Infrastructure.Core.Ship
{
    public class Ship : NetworkBehaviour
    {
        /// <summary>
        /// Raised on each client by RpcOnCloseRequired with the seconds left before the doors
        /// close; being static, subscribers need no reference to the ship.
        /// </summary>
        public static event Action<float> ClientCloseRequired;
        
        /// <summary>
        /// Raised on the server in Return, right after players still outside have been killed, even
        /// when nobody was outside.
        /// </summary>
        public event Action AllDead;

        /// <summary>
        /// Raised on the server at the very end of Fly, after the doors have been told to open.
        /// </summary>
        public event Action OpenRequired;

        /// <summary>
        /// Raised on clients with the quota service's remaining days once Fly has started the game.
        /// </summary>
        public static event Action<int> ClientArrived;
        
        /// <summary>
        /// Raised on clients with the money service's current value after the game has been
        /// stopped.
        /// </summary>
        public static event Action<int> ClientReturned;

        /// <summary>
        /// Server-side twin of ClientCloseRequired, raised with the same _deadDelay.
        /// </summary>
        public static event Action<float> CloseRequired;
        
        /// <summary>
        /// Raised on clients with their own serialized _flyTime whenever a flight begins, in either
        /// direction.
        /// </summary>
        public static event Action<float> ClientShipStarted;

        [SerializeField] private ShipObjectTransformSetter _objectTransformSetter;
        [SerializeField] private ItemsDatabase _itemsDatabase;
        [SerializeField] private SpaceWarpView _warpEffect;
        [SerializeField] private Animator _animator;
        [SerializeField] private Animator _doorsAnimator;
        [SerializeField] private Transform _specsPoint;
        /// <summary>
        /// Seconds both Fly and Return wait in flight before starting or stopping the game.
        /// </summary>
        [SerializeField] private float _flyTime;
        /// <summary>
        /// Seconds between the start of a return and the doors closing; players still outside at
        /// that point die.
        /// </summary>
        [SerializeField] private float _deadDelay = 10f;
        [SerializeField] private ShipAudio _audio;

        /// <summary>
        /// True while Return runs past its GameStarted check; ReturnAutomatically reads it to avoid
        /// a second overlapping return.
        /// </summary>
        private bool _isReturning;

        /// <summary>
        /// Found lazily by IsInsideShip as the first trigger collider on this GameObject.
        /// </summary>
        private Collider _shipTrigger;
        /// <summary>
        /// Players who left the ship trigger and have not re-entered; Return kills whoever is still
        /// listed when the doors close.
        /// </summary>
        private readonly List<SteamPlayer> _outPlayers = new List<SteamPlayer>();
        /// <summary>
        /// Reused between saves; Save clears its item list first and Load overwrites it in place.
        /// </summary>
        private ShipData _data = new ShipData();
        private const string FileName = "ship_save.json";
        private const string SavePath = "Saves";

        /// <summary>
        /// Makes Load run at most once even if the server starts this object again.
        /// </summary>
        private bool _loaded;

        private readonly int RunAnimation = Animator.StringToHash("Run");
        private readonly int IdleAnimation =  Animator.StringToHash("Idle");
        private readonly int OpenAnimation = Animator.StringToHash("Open");
        private readonly int CloseAnimation = Animator.StringToHash("Close");

        /// <summary>
        /// Publishes the spectator point and this ship to the local players service so client-side
        /// code can reach them, then starts the ambient loop.
        /// </summary>
        public override void OnStartClient()
        {
            ServiceLocator.G.Get<IGameLocalPlayersService>().ShipView = _specsPoint;
            ServiceLocator.G.Get<IGameLocalPlayersService>().Ship = this;
            _audio.PlayAmbient();
        }

        public override void OnStartServer()
        {
            if (!_loaded)
            {
                Load();
            }
            
            (NetworkManager.singleton as GameNetworkManager).Disconnected += Save;
            // Both this subscription and saving on disconnect are removed again in OnStopServer.
            ServiceLocator.G.Get<IPlayersLiveController>().AllDead += ReturnAutomatically;
        }

        public override void OnStopServer()
        {
            (NetworkManager.singleton as GameNetworkManager).Disconnected -= Save;
            // Any exception from resolving the service or unsubscribing is swallowed so server
            // shutdown carries on.
            try
            {
                ServiceLocator.G.Get<IPlayersLiveController>().AllDead -= ReturnAutomatically;
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Handler for the all-dead event; exceptions are caught and logged here because an async
        /// void method gives no task for a caller to observe.
        /// </summary>
        [Server]
        private async void ReturnAutomatically()
        {
            try
            {
                // A return already in progress, for example one started from the lever, is left to
                // finish.
                if (_isReturning) return;
                await Return();
            }
            catch (Exception e)
            {
                this.LogError("Error in ReturnAutomatically: ", e);
            }
        }
        
        [ServerCallback]
        private void OnTriggerEnter(Collider other)
        {
            if (!NetworkServer.active) return;
            if (other.TryGetComponent<SteamPlayer>(out var player))
            {
                this.Log("Player in the ship: " + player.SteamId);
                // Re-entering takes the player off the kill list; Remove does nothing if they were
                // not on it.
                _outPlayers.Remove(player);
            }
        }

        [ServerCallback]
        private void OnTriggerExit(Collider other)
        {
            if (!NetworkServer.active) return;
            if (other.TryGetComponent<SteamPlayer>(out var player))
            {
                // Keeps each player on the list at most once however often the trigger reports an
                // exit.
                if (_outPlayers.Contains(player)) return;
                this.Log("Player out the ship: " + player.SteamId);
                _outPlayers.Add(player);
            }
        }

        [Server]
        public async UniTask Return()
        {
            var networkManager = NetworkManager.singleton as GameNetworkManager;
            // Outside a running game a return does nothing, not even setting _isReturning.
            if (!networkManager.GameStarted) return;

            RpcPlayAccelSequence();

            _isReturning = true;
            _animator.Play(RunAnimation, 0);
            
            CloseRequired?.Invoke(_deadDelay);
            RpcOnCloseRequired(_deadDelay);
            // Players have _deadDelay seconds to get back in before the doors close.
            await UniTask.Delay(TimeSpan.FromSeconds(_deadDelay));
            _doorsAnimator.Play(CloseAnimation);
            
            RpcPlaySoundDoor(false);
            RpcPlayFlasherSound();

            var controller = ServiceLocator.G.Get<IPlayersLiveController>();
            // Only players still listed as outside after the countdown are killed.
            foreach (SteamPlayer player in _outPlayers)
            {
                controller.KillPlayer(player);
            }
            AllDead?.Invoke();
            
            RpcPlayEffect();
            _animator.Play(RunAnimation, 1);

            RpcStartShip();
            // Items outside are destroyed before saving; Save also filters by the trigger on its
            // own.
            DestroyOutObjects();
            Save();
            await UniTask.Delay(TimeSpan.FromSeconds(_flyTime));

            _animator.Play(IdleAnimation, 1);

            // The game is stopped before clients receive the final money value.
            await networkManager.StopGame();
            RpcOrderEnd(ServiceLocator.G.Get<IMoneyService>().Money.CurrentValue);

            _isReturning = false;
        }

        /// <summary>
        /// Reverse of Return: flies first, then starts the game and opens the doors; it does not
        /// check GameStarted itself, Toggle makes that choice.
        /// </summary>
        [Server]
        public async UniTask Fly()
        {
            var networkManager = NetworkManager.singleton as GameNetworkManager;
            RpcPlayFlasherSound();
            RpcPlayDecelSequence();
            
            _animator.Play(RunAnimation, 0);
            _animator.Play(RunAnimation, 1);

            RpcStartShip();
            await UniTask.Delay(TimeSpan.FromSeconds(_flyTime));
            
            _animator.Play(IdleAnimation, 1);
            
            await networkManager.StartGame();
            RpcStopEffect();
            RpcClientArrive(ServiceLocator.G.Get<IQuotaService>().RemainingDays);
            _doorsAnimator.Play(OpenAnimation);
            RpcPlaySoundDoor(true);
            OpenRequired?.Invoke();
        }

        [Server]
        private void DestroyOutObjects()
        {
            var items = FindObjectsByType<WorldItem>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);

            foreach (var item in items)
            {
                if (!IsInsideShip(item))
                {
                    NetworkServer.Destroy(item.gameObject);
                }
            }
        }

        [Server]
        private bool IsInsideShip(WorldItem item)
        {
            // If no trigger collider exists, the field stays null, the search repeats on every
            // call and every item counts as outside.
            if (_shipTrigger == null)
            {
                Collider[] colliders = GetComponents<Collider>();
                foreach (var col in colliders)
                {
                    if (col.isTrigger)
                    {
                        _shipTrigger = col;
                        break;
                    }
                }
            }

            if (_shipTrigger == null || item.Collider == null)
            {
                return false;
            }

            // The test box is centred on the item's position, uses the extents of its
            // world-aligned collider bounds and the item's rotation; bounds extents (0.5, 0.25,
            // 0.5) give a 1 x 0.5 x 1 box. Any overlap at all with the ship trigger counts as
            // inside.
            Vector3 checkCenter = item.transform.position;
            Bounds itemBounds = item.Collider.bounds;
            
            // QueryTriggerInteraction.Collide is needed because the ship collider is a trigger and
            // would otherwise be left out of the results.
            Collider[] overlaps = Physics.OverlapBox(
                checkCenter,
                itemBounds.extents,
                item.transform.rotation,
                Physics.AllLayers,
                QueryTriggerInteraction.Collide
            );

            foreach (var col in overlaps)
            {
                if (col == _shipTrigger)
                {
                    return true;
                }
            }

            return false;
        }

        [Server]
        private void Save()
        {
            _data.Items.Clear();

            var items = FindObjectsByType<WorldItem>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);

            foreach (var item in items)
            {
                // Only items touching the ship trigger are written, each as its database Id plus
                // its State.
                if (!IsInsideShip(item)) continue;
                
                _data.Items.Add(new SaveItemData()
                {
                    Id = item.ItemData.Id,
                    Data = item.State
                });
            }
            
            // The file path is persistentDataPath/Saves/ship_save.json, the same path Load reads.
            string fullPath = Path.Combine(Application.persistentDataPath, SavePath, FileName);
            string directory = Path.GetDirectoryName(fullPath);
            
            if (directory != null && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            
            string jsonString = JsonUtility.ToJson(_data);
            File.WriteAllText(fullPath, jsonString);
        }

        [Server]
        private void Load()
        {
            // The flag is set before the file check, so a missing file still counts as loaded.
            _loaded = true;

            string fullPath = Path.Combine(Application.persistentDataPath, SavePath, FileName);
            
            if (!File.Exists(fullPath))
            {
                this.LogWarning("Save file doesn't exist");
                return;
            }
            
            string jsonString = File.ReadAllText(fullPath);
            JsonUtility.FromJsonOverwrite(jsonString, _data);

            foreach (var item in _data.Items)
            {
                // Items are matched by Id; an unknown Id or an entry without a prefab is logged
                // and skipped.
                var itemData = _itemsDatabase.Items.FirstOrDefault(p => p.Id == item.Id);
                var prefab = itemData?.WorldItemPrefab;
                if (!prefab)
                {
                    this.LogError("Not found item in item database");
                    continue;
                }

                var instance = Instantiate(prefab);
                instance.Initialize(item.Data);
                
                // The transform setter decides where the item goes; if placement fails, the local
                // instance is destroyed and never spawned to clients.
                if (_objectTransformSetter.Place(instance))
                {
                    this.Log($"Spawned prefab: {instance.gameObject} with data: {JsonConvert.SerializeObject(item.Data)}");
                    NetworkServer.Spawn(instance.gameObject);
                }
                else
                {
                    this.LogWarning($"Cannot spawn prefab: {instance.gameObject}");
                    Destroy(instance.gameObject);
                }
            }
        }

        [ClientRpc]
        private void RpcOrderEnd(int cash)
        {
            ClientReturned?.Invoke(cash);
        }
        
        [ClientRpc]
        private void RpcOnCloseRequired(float time)
        {
            ClientCloseRequired?.Invoke(time);
        }

        [ClientRpc]
        private void RpcClientArrive(int daysRemaining)
        {
            ClientArrived?.Invoke(daysRemaining);
        }

        [ClientRpc]
        private void RpcPlayEffect()
        {
            _warpEffect.Play();
        }

        [ClientRpc]
        private void RpcStopEffect()
        {
            _warpEffect.Stop();
        }

        [ClientRpc]
        private void RpcStartShip()
        {
            // _flyTime is not sent with the call; each client reads its own serialized value.
            ClientShipStarted?.Invoke(_flyTime);
        }
        
        [ClientRpc]
        private void RpcPlaySoundDoor(bool open)
        {
            _audio.DoorStateChanged(open);
        }
        
        [ClientRpc]
        private void RpcPlayLeverSound()
        {
            _audio.PlayLeverSound();
        }

        [ClientRpc]
        private void RpcPlayFlasherSound()
        {
            _audio.PlayFlasherSound();
        }
        
        [ClientRpc]
        private void RpcPlayAccelSequence()
        {
            // The sequence runs without being awaited, so the RPC returns at once.
            _audio.StartAccelerationSequence().Forget();
        }
        
        [ClientRpc]
        private void RpcPlayDecelSequence()
        {
            _audio.StartDecelerationSequence().Forget();
        }
        
        /// <summary>
        /// Lever action on the server: plays the lever sound, then starts Return during a game or
        /// Fly otherwise, without awaiting either.
        /// </summary>
        [Server]
        public void Toggle()
        {
            var networkManager = NetworkManager.singleton as GameNetworkManager;
            
            RpcPlayLeverSound();

            if (networkManager.GameStarted)
            {
                Return().Forget();
            }
            else
            {
                Fly().Forget();
            }
        }
    }
}
