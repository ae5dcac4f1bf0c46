/*
 * Base for objects whose look depends on whether a shop item is unlocked. At Start it calls
 * OnLocked or OnUnlocked to match the current state. It then calls OnUnlocked again each time the
 * unlock service reports that item's id, until this object is destroyed.
 */
using Game.Infrastructure.Core.Services.Unlock;
using Game.Infrastructure.Core.Shop.Configs;
using Game.Infrastructure.Injection;
using R3;
using UnityEngine;

namespace Game.Infrastructure.Core.Items.ShipItems
{
    public abstract class UnlockableEntity : MonoBehaviour
    {
        [SerializeField] private ShopUnlockableItem _unlockableItem;
        
        protected abstract void OnUnlocked();
        protected abstract void OnLocked();
        
        protected virtual void Start()
        {
            IUnlocksService unlocksService = ServiceLocator.G.Get<IUnlocksService>();
            
            if (unlocksService.IsUnlocked(_unlockableItem.Id))
            {
                OnUnlocked();
            }
            else
            {
                OnLocked();
            }
            
            // Only unlock events are handled, so nothing here calls OnLocked after Start.
            unlocksService.OnItemUnlocked
                .Subscribe(unlockedId =>
                {
                    if (unlockedId == _unlockableItem.Id)
                    {
                        OnUnlocked();
                    }
                })
                .RegisterTo(destroyCancellationToken);
        }
    }
}
