/*
 * Networked item lying in the world that a player can pick up, throw or hit things with. Its state
 * is a byte array kept in a SyncVar. The server sets it either through Initialize or, on spawn,
 * from ItemData.InitialState. Clients pass every change to the item's visuals through the SyncVar
 * hook. On the server, Interact runs the item's interact actions and moves the item into the
 * player's inventory, destroying the network object if the inventory accepts it. Collisions send
 * an effect RPC to clients and let collide actions rewrite the state. Destroyed is raised whenever
 * the Unity object is destroyed.
 */
using System;
using Game.Infrastructure.Core.Gravity;
using Game.Infrastructure.Core.Interactions.World.Actions.Base;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Core.Player.Inventory;
using Game.Infrastructure.Core.Services.Audio;
using Game.Infrastructure.Injection;
using Game.Infrastructure.Utils;
using Mirror;
using R3;
using UnityEngine;

namespace Game.Infrastructure.Core.Interactions.World
{
    public class WorldItem : ItemGravityStateTrigger, IInteractable
    {
        [field: SerializeField] public ItemData ItemData { get; private set; }
        public Collider Collider { get; private set; }
        [SerializeField] private ItemVisuals _visuals;

        [SyncVar(hook = nameof(OnItemStateChanged))]
        private byte[] _itemState;

        private Rigidbody _throwRigidbody;
        private bool _initialized;

        private IAudioService _audioService;
        /// <summary>
        /// Must be called before the object is spawned. The _initialized flag is what stops
        /// OnStartServer from replacing this state with the default.
        /// </summary>
        [Server]
        public void Initialize(byte[] state)
        {
            _itemState = state;
            _initialized = true;
        }
        public event Action<WorldItem> Destroyed;
        public bool IsUsable  => false;
        public GameObject GameObject => gameObject;
        public float HoldTime => 0;
        public byte[] State => _itemState;
        public ItemVisuals Visuals => _visuals;

        private void Awake()
        {
            _throwRigidbody = GetComponent<Rigidbody>();
            // The collider is taken from the visuals object, so _visuals has to be assigned before
            // Awake runs.
            Collider = _visuals.GetComponent<Collider>();
            _audioService = ServiceLocator.G.Get<IAudioService>();
        }
        
        public override void OnStartServer()
        {
            base.OnStartServer();

            // Applies the default state only to items that Initialize did not set. If there is no
            // InitialState, an empty ItemStateData is serialized instead.
            if (_initialized) return;
            
            var stateData = ItemData.InitialState ?? new ItemStateData();
            _itemState = stateData.Serialize();
        }
        
        [ClientRpc]
        public void RpcPlaySound(int soundHash, float volume = 1f)
        {
            if (ItemData?.AudioConfig == null)
            {
                this.LogError("Audio config not found on itemData");
                
                return;
            }

            var clip = ItemData.AudioConfig.GetClip(soundHash);
            if (clip != null)
            {
                _audioService.PlaySfx(clip, transform.position, volume);
                return;
            }
            
            this.LogError($"Audio clip {soundHash} not found on itemData");
        }

        [Server]
        public void Interact(SteamPlayer player)
        {
            this.Log("interact called");
            if (!player.TryGetComponent<PlayerInventory>(out var playerInventory))
            {
                return;
            }
            this.Log("PlayerInventory found");
                
            // Starts from the current state. Each interact action replaces it, so the state handed
            // to the inventory is the last action's result, or the unchanged state if there are no
            // actions.
            var state = _itemState;
            
            if (ItemData?.InteractActions != null)
            {
                foreach (var action in ItemData.InteractActions)
                {
                    state = action.OnInteractHandler(player, this);
                }
            }

            
            // The world object is removed only if the inventory accepts the item. A rejected
            // pickup leaves the item in place.
            if (playerInventory.AddItem(ItemData.Id, state))
            {
                NetworkServer.Destroy(gameObject);
            }
        }

        [Server]
        public void Throw(float force)
        {
            _throwRigidbody.AddForce(transform.forward * force , ForceMode.Impulse);
        }

        public string GetHint()
        {
            return "Pick Up";
        }


        /// <summary>
        /// Mirror hook. It forwards the new state to the visuals so the model reflects the synced
        /// data.
        /// </summary>
        private void OnItemStateChanged(byte[] _, byte[] itemState)
        {
            _visuals.UpdateData(itemState);
        }

        /// <summary>
        /// Runs only on the server. The first contact point and the relative speed are sent to
        /// clients for effects.
        /// </summary>
        [ServerCallback]
        private void OnCollisionEnter(Collision collision)
        {
            if (collision.contactCount > 0)
            {
                var contact = collision.GetContact(0);
                var velocityMagnitude = collision.relativeVelocity.magnitude;
                RpcTriggerCollisionVfx(contact.point, contact.normal, velocityMagnitude);
            }
            
            // Each collide action's return value overwrites the synced state in turn, so the last
            // action's result is what clients receive.
            ItemData?.CollideActions?.ForEach(a => _itemState = a.OnCollisionEnterHandler(collision, this));
        }

        [ClientRpc]
        private void RpcTriggerCollisionVfx(Vector3 contactPoint, Vector3 contactNormal, float velocityMagnitude)
        {
            _visuals?.OnNetworkCollisionEnter(contactPoint, contactNormal, velocityMagnitude);
        }

        /// <summary>
        /// Destroyed fires on any destruction of this object, including the network destroy after a
        /// pickup.
        /// </summary>
        private void OnDestroy()
        {
            Destroyed?.Invoke(this);
        }
    }
}
