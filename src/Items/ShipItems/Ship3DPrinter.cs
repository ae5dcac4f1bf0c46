/*
 * Prints queued items on the server one at a time and mirrors the effects on clients.
 * QueueForPrinting rejects items without a world prefab, adds the rest to a FIFO queue and starts
 * the print routine only when none is running. The routine closes the door and has clients play
 * sound and animation for the print duration. It then spawns the networked item, opens the door
 * and waits until that item is destroyed before taking the next entry. The door state is a synced
 * field whose hook drives the door animator.
 */
using Cysharp.Threading.Tasks;
using Game.Infrastructure.Core.Interactions.World;
using Game.Infrastructure.Core.Items.ShipItems.Printer;
using Game.Infrastructure.Utils;
using Mirror;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace Game.Infrastructure.Core.Items.ShipItems
{
    public class Ship3DPrinter : NetworkBehaviour
    {
        [SerializeField] private float _printDuration = 5f;
        [SerializeField] private float _doorOpenDuration = 3f;
        [SerializeField] private Transform _spawnPoint;
        [SerializeField] private Animator _doorAnimator;
        [SerializeField] private PrinterAudio _audio;
        [SerializeField] private PrinterVisual _visual;
        [SerializeField] private ItemsDatabase _itemsDatabase;

        /// <summary>
        /// Items waiting to print, in the order they were queued; it is only touched by server
        /// methods.
        /// </summary>
        private readonly Queue<ItemData> _printQueue = new();

        /// <summary>
        /// True while PrintRoutineAsync runs, so a second routine is not started while the first
        /// still drains the queue.
        /// </summary>
        private bool _isPrinting;

        [SyncVar(hook = nameof(OnDoorStateChanged))]
        private bool _isDoorOpen;

        [Server]
        public void QueueForPrinting(ItemData itemData)
        {
            if (!NetworkServer.active)
                return;

            if (itemData == null || itemData.WorldItemPrefab == null)
            {
                this.LogError("Invalid ItemData or missing WorldItemPrefab");
                return;
            }

            _printQueue.Enqueue(itemData);
            
            this.Log($"Queued for printing: {itemData.name}. Queue size: {_printQueue.Count}");

            if (!_isPrinting)
            {
                // The routine is bound to this object's destroy token, so destroying the printer
                // cancels any print or wait in progress.
                PrintRoutineAsync(this.GetCancellationTokenOnDestroy()).Forget();
            }
        }

        [Server]
        private async UniTaskVoid PrintRoutineAsync(CancellationToken token)
        {
            _isPrinting = true;

            try
            {
                while (_printQueue.Count > 0)
                {
                    ItemData itemData = _printQueue.Dequeue();
                    
                    _isDoorOpen = false;
                    
                    // Only the item's Id is sent; each client looks the data up in its own items
                    // database.
                    RpcPlayPrintEffect(itemData.Id, _printDuration);

                    await UniTask.WaitForSeconds(_printDuration, cancellationToken: token);

                    RpcStopPrintEffect();

                    WorldItem spawnedItem = Instantiate(itemData.WorldItemPrefab, _spawnPoint.position, _spawnPoint.rotation);
                    NetworkServer.Spawn(spawnedItem.gameObject);

                    bool destroyed = false;
                    // The next queued item waits until this one raises Destroyed, so a printed
                    // item left in the tray holds up the whole queue.
                    spawnedItem.Destroyed += (item) => destroyed = true;

                    _isDoorOpen = true;

                    await UniTask.WaitUntil(() => destroyed, cancellationToken: token);
                }
            }
            finally
            {
                // This runs on completion and on cancellation, leaving the door closed, the flag
                // cleared and client sound stopped, so a later QueueForPrinting can start a fresh
                // routine.
                _isDoorOpen = false;
                _isPrinting = false;
                RpcStopPrintEffect();
            }
        }

        [ClientRpc]
        private void RpcPlayPrintEffect(int itemId, float duration)
        {
            if (_audio != null)
            {
                _audio.PlayPrintSound();
            }

            if (_visual != null && _itemsDatabase != null)
            {
                ItemData itemData = _itemsDatabase.Items.FirstOrDefault(i => i.Id == itemId);
            
                if (itemData != null && itemData.WorldItemPrefab != null && itemData.WorldItemPrefab.Visuals != null)
                {
                    GameObject visualPrefab = itemData.WorldItemPrefab.Visuals.gameObject;
                
                    _visual.AnimatePrintingAsync(visualPrefab, duration, this.GetCancellationTokenOnDestroy()).Forget();
                }
            }
        }

        [ClientRpc]
        private void RpcStopPrintEffect()
        {
            if (_audio != null)
            {
                _audio.StopSound();
            }
        }

        private void OnDoorStateChanged(bool oldState, bool newState)
        {
            // Each change fires one trigger on the door animator: ToOpen when the door opens,
            // ToClose when it closes.
            if (_isDoorOpen)
            {
                _doorAnimator.SetTrigger("ToOpen");
            }
            else
            {
                _doorAnimator.SetTrigger("ToClose");
            }
        }
    }
}
