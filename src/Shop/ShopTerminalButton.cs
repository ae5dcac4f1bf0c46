/*
 * Makes one physical shop button that forwards interactions to the ShopTerminal nearest to it,
 * found once in Start, and builds the hint text shown for it. For a buy button the hint walks the
 * same checks as a purchase: the item's CanBuy reason first, then the ticket balance, then the
 * item name.
 */
using Game.Infrastructure.Core.Interactions;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Core.Services.Money;
using Game.Infrastructure.Core.Shop;
using Game.Infrastructure.Injection;
using UnityEngine;

namespace Game.Infrastructure.Core.Shop
{
    [RequireComponent(typeof(Mirror.NetworkIdentity))]
    public class ShopTerminalButton : MonoBehaviour, IInteractable
    {
        [SerializeField] private ShopButtonType _buttonType;
        private ShopTerminal _terminal;

        [field: SerializeField]
        public float HoldTime { get; private set; }

        public bool IsUsable => true;

        public GameObject GameObject => gameObject;

        void Start()
        {
            // Keeps the terminal with the smallest distance; with no terminals in the scene
            // _terminal stays null, so Interact does nothing and GetHint returns the fixed labels.
            var terminals = FindObjectsOfType<ShopTerminal>();
            
            float closestDist = Mathf.Infinity;
            foreach (var t in terminals)
            {
                var dist = Vector3.Distance(transform.position, t.transform.position);
                if (dist < closestDist)
                {
                    closestDist = dist;
                    _terminal = t;
                }
            }
        }

        public void Interact(SteamPlayer player)
        {
            if (_terminal != null)
            {
                _terminal.ServerHandleButton(player, _buttonType);
            }
        }

        public string GetHint()
        {
            if (_buttonType == ShopButtonType.Buy && _terminal != null)
            {
                var currentItem = _terminal.GetCurrentItem();
                if (currentItem != null)
                {
                    if (!currentItem.CanBuy(_terminal, out var failReason))
                    {
                        return failReason;
                    }

                    var wallet = ServiceLocator.G.Get<IMoneyService>();
                    // Shows a shortage before any purchase is tried; a missing money service skips
                    // this check and offers the purchase.
                    if (wallet != null && wallet.Tickets.CurrentValue < currentItem.Cost) 
                        return "Not enough tickets";

                    return $"Buy {currentItem.DisplayName}";
                }
            }

            // Reached by non-buy buttons, or by a buy button with no terminal or an empty catalog.
            return _buttonType switch
            {
                ShopButtonType.Previous => "Previous Item",
                ShopButtonType.Next => "Next Item",
                ShopButtonType.Buy => "Buy Item",
                _ => "Interact"
            };
        }
    }
}
