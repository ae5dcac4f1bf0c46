/*
 * Runs a networked shop terminal where a server-side index into the catalog picks the displayed
 * item. Buttons call ServerHandleButton, which moves the index or tries a purchase, then tells
 * every client to play a press or error sound. The index is a SyncVar, so clients learn of changes
 * through its hook and raise OnDisplayItemChanged for displays. A purchase checks the item's own
 * CanBuy, then takes tickets from the money service fetched in Start, and only then calls
 * ProcessPurchase.
 */
using System;
using System.Collections.Generic;
using Game.Infrastructure.Core.Items.ShipItems;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Core.Services.Audio;
using Game.Infrastructure.Core.Services.Money;
using Game.Infrastructure.Core.Shop.Configs;
using Game.Infrastructure.Injection;
using Game.Infrastructure.Utils;
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Shop
{
    public class ShopTerminal : NetworkBehaviour
    {
        [SerializeField] private Ship3DPrinter _printer;
        [SerializeField] private List<ShopItemConfig> _catalog;

        [SerializeField] private AudioClip _buttonPressSound;
        [SerializeField] private AudioClip _errorSound;
        [SerializeField] private Transform _shopSoundPosition;

        /// <summary>
        /// Stays in 0..Count-1 because only ServerHandleButton writes it, with wrap-around in both
        /// directions.
        /// </summary>
        [SyncVar(hook = nameof(OnCurrentIndexChanged))]
        private int _currentIndex;

        public event Action<ShopItemConfig> OnDisplayItemChanged;
        public Ship3DPrinter Printer => _printer;
        public IReadOnlyList<ShopItemConfig> Catalog => _catalog;
        private IMoneyService _currencyService;

        void Start()
        {
            _currencyService = ServiceLocator.G.Get<IMoneyService>();
        }

        public override void OnStartClient()
        {
            // Raises the event once on client start so displays show the item synced at spawn, not
            // only after the first change.
            if (_catalog.Count > 0)
            {
                OnDisplayItemChanged?.Invoke(_catalog[_currentIndex]);
            }
        }

        public ShopItemConfig GetCurrentItem()
        {
            if (_catalog == null || _catalog.Count == 0) return null;
            return _catalog[_currentIndex];
        }

        [Server]
        public void ServerHandleButton(SteamPlayer player, ShopButtonType buttonType)
        {
            if (_catalog.Count == 0) return;

            bool isError = false;

            switch (buttonType)
            {
                case ShopButtonType.Next:
                    // Wraps forward: with 3 items, index 2 becomes (2+1)%3 = 0.
                    _currentIndex = (_currentIndex + 1) % _catalog.Count;
                    break;
                case ShopButtonType.Previous:
                    int previousIndex = _currentIndex - 1;
                    // Wraps backward: with 3 items, index 0 becomes 2.
                    if (previousIndex < 0) previousIndex = _catalog.Count - 1;
                    _currentIndex = previousIndex;
                    break;
                case ShopButtonType.Buy:
                    isError = !TryBuyCurrentItem();
                    break;
            }

            // Sent for every button type; only a failed purchase selects the error sound.
            RpcPlaySound(isError);
        }

        [Server]
        private bool TryBuyCurrentItem()
        {
            var itemToBuy = _catalog[_currentIndex];
            if (!itemToBuy.CanBuy(this, out var failReason))
            {
                this.Log($"Cannot buy {itemToBuy.DisplayName}. Reason: {failReason}");
                return false;
            }

            // Tickets are taken only after CanBuy passes, and ProcessPurchase runs only when the
            // deduction succeeded, so a refused or unaffordable item changes nothing.
            if (_currencyService.TryDecreaseTickets(itemToBuy.Cost))
            {
                this.Log($"Item {itemToBuy.DisplayName} bought for {itemToBuy.Cost}!");
                itemToBuy.ProcessPurchase(this);
                return true;
            }
            this.Log("Not enough money!");
            return false;
        }

        [ClientRpc]
        private void RpcPlaySound(bool isError)
        {
            var audioService = ServiceLocator.G.Get<IAudioService>();
            if (audioService == null) return;

            AudioClip clip = isError ? _errorSound : _buttonPressSound;
            
            if (clip != null)
            {
                audioService.PlaySfx(clip, _shopSoundPosition.position);
            }
        }

        private void OnCurrentIndexChanged(int oldIndex, int newIndex)
        {
            if (_catalog.Count > 0)
            {
                OnDisplayItemChanged?.Invoke(_catalog[newIndex]);
            }
        }
    }
}
