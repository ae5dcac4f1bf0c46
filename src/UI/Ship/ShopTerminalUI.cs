/*
 * Drives a shop terminal's screen. The icon, name and cost follow the terminal's displayed-item
 * event, and the ticket count follows the money service's Tickets stream. The buy-status label and
 * background are recomputed whenever either one changes. Start connects both sources and draws the
 * current item if the catalog has entries, and OnDestroy disconnects them.
 */
using Game.Infrastructure.Core.Services.Money;
using Game.Infrastructure.Core.Shop;
using Game.Infrastructure.Core.Shop.Configs;
using Game.Infrastructure.Injection.ServiceLocator;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;
using R3;

namespace Game.Infrastructure.Core.UI.Ship
{
    public class ShopTerminalUI : MonoBehaviour
    {
        [SerializeField] private ShopTerminal _terminal;
        [SerializeField] private Image _itemIcon;
        [SerializeField] private TMP_Text _itemNameText;
        [SerializeField] private TMP_Text _itemCostText;
        [SerializeField] private TMP_Text _ticketsAmountText;
        [SerializeField] private TMP_Text _buyStatusText;
        [SerializeField] private Image _buyStatusBackground;
        [SerializeField] private Color _canBuyColor = Color.green;
        [SerializeField] private Color _cannotBuyColor = Color.red;
        
        private IMoneyService _currencyService;
        private IDisposable _ticketsSubscription;
        private ShopItemConfig _currentItem;
        
        private void Start()
        {
            _terminal.OnDisplayItemChanged += UpdateUI;

            _currencyService = G.Get<IMoneyService>();
            // _currentItem may still be null when the first ticket value arrives, in which case
            // only the count is drawn.
            _ticketsSubscription = _currencyService.Tickets.Subscribe(UpdateTicketsUI);

            // With a missing or empty catalog, the item fields keep their prefab contents and no
            // status is drawn until an item event arrives.
            if (_terminal.Catalog != null && _terminal.Catalog.Count > 0)
            {
                UpdateUI(_terminal.GetCurrentItem());
            }
        }

        private void UpdateUI(ShopItemConfig itemConfig)
        {
            _currentItem = itemConfig;
            
            // A null item is still stored, so the old icon and texts stay on screen while
            // UpdateBuyStatus returns early and leaves the last status.
            if (itemConfig != null)
            {
                _itemIcon.sprite = itemConfig.Icon;
                _itemNameText.text = itemConfig.DisplayName;
                _itemCostText.text = $"${itemConfig.Cost}";
            }

            UpdateBuyStatus();
        }

        private void UpdateTicketsUI(int currentTickets)
        {
            _ticketsAmountText.text = $"{currentTickets}";
            UpdateBuyStatus();
        }

        private void UpdateBuyStatus()
        {
            // Before Start sets the service, or while no item is shown, the status is left
            // unchanged.
            if (_currentItem == null || _currencyService == null)
                return;

            // First check if item can be bought
            string cannotBuyReason;
            // Refusals from the item itself come before funds: an item that CanBuy rejects shows
            // its reason even when there are enough tickets.
            if (!_currentItem.CanBuy(_terminal, out cannotBuyReason))
            {
                SetStatusUI(cannotBuyReason, _cannotBuyColor);
                return;
            }

            // Then check currency
            if (_currencyService.Tickets.CurrentValue < _currentItem.Cost)
            {
                // For example, with 40 tickets and a cost of 50, 40 < 50 shows this message, while
                // 50 tickets would pass.
                SetStatusUI("Not enough tickets", _cannotBuyColor);
                return;
            }

            SetStatusUI("BUY", _canBuyColor);
        }

        private void SetStatusUI(string text, Color color)
        {
            // Both targets are optional, so a terminal without a label or background still updates
            // the rest.
            if (_buyStatusText != null)
            {
                _buyStatusText.text = text;
            }

            if (_buyStatusBackground != null)
            {
                _buyStatusBackground.color = color;
            }
        }
        
        private void OnDestroy()
        {
            // Unity's overloaded null check also skips a terminal that has already been destroyed.
            if (_terminal != null)
            {
                _terminal.OnDisplayItemChanged -= UpdateUI;
            }
            
            _ticketsSubscription?.Dispose();
        }
    }
}
