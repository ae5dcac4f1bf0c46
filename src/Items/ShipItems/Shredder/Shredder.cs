/*
 * Server-side trigger zone that destroys networked items for a money reward and drains the charge
 * of living players who enter it, then plays shredding sound and animation on every client. Items
 * are recognised by a WorldItem on the collider's attached rigidbody, and players by a
 * PlayerCharge among the collider's parents; items are checked first. A set of recently shredded
 * network ids blocks double rewards for a single item.
 */
using Cysharp.Threading.Tasks;
using Game.Infrastructure.Core.Interactions.World;
using Game.Infrastructure.Core.Player.Charge;
using Game.Infrastructure.Core.Services.Money;
using Game.Infrastructure.Injection;
using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Infrastructure.Core.Items.ShipItems.Shredder
{
    [RequireComponent(typeof(Collider))]
    public class Shredder : NetworkBehaviour
    {
        [SerializeField] private int _rewardPerItem = 15;
        [SerializeField] private ShredderAudio _audio;
        [SerializeField] private ShredderVisual _visual;
        
        private IMoneyService _moneyService;
        private readonly HashSet<uint> _processingItems = new();
        
        public override void OnStartServer()
        {
            base.OnStartServer();
            
            _moneyService = ServiceLocator.G.Get<IMoneyService>();

            // The collider is forced to be a trigger, so entering objects raise OnTriggerEnter
            // instead of colliding.
            GetComponent<Collider>().isTrigger = true;
        }

        [ServerCallback]
        private void OnTriggerEnter(Collider other)
        {
            if (!NetworkServer.active)
                return;
            
            if (other.attachedRigidbody != null && other.attachedRigidbody.TryGetComponent(out WorldItem item))
            {
                ShredItem(item);
                return;
            }
            
            PlayerCharge playerCharge = other.GetComponentInParent<PlayerCharge>();
            
            if (playerCharge != null && !playerCharge.IsDead)
            {
                ShredPlayer(playerCharge);
            }
        }

        [Server]
        private void ShredItem(WorldItem item)
        {
            uint netId = item.netId;

            // Add returns false for an id already in the set, so repeated trigger entries by the
            // same item, such as from several of its colliders, pay and destroy only once.
            if (!_processingItems.Add(netId))
                return;

            _moneyService.AddMoney(_rewardPerItem);
            
            NetworkServer.Destroy(item.gameObject);
            
            RpcPlayShredEffects();
            
            ForgetProcessedItemAsync(netId).Forget();
        }

        [Server]
        private void ShredPlayer(PlayerCharge playerCharge)
        {
            playerCharge.DecreaseCharge(1000f);
            
            RpcPlayShredEffects();
        }
        
        private async UniTaskVoid ForgetProcessedItemAsync(uint netId)
        {
            // The id stays blocked for one second; after that the entry is removed so the set does
            // not keep growing.
            await UniTask.Delay(TimeSpan.FromSeconds(1), cancellationToken: destroyCancellationToken);
            
            _processingItems.Remove(netId);
        }

        [ClientRpc]
        private void RpcPlayShredEffects()
        {
            _audio.PlayShredSequence();
            _visual.PlayEatingAnimation();
        }
    }
}
