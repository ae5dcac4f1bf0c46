/*
 * Displays one inventory slot: an icon image, plus a highlight object that Select and Deselect
 * turn on and off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.Infrastructure.Core.UI.Player.Inventory
{
    public class InventorySlotView: MonoBehaviour
    {
        [SerializeField] private Image _icon;
        [SerializeField] private Image _selectHover;

        private Color _disabledColor;
        
        private void Start()
        {
            // Opaque white shows a sprite untinted, while this copy with alpha 0 hides the icon
            // and leaves the Image active.
            _disabledColor = Color.white;
            _disabledColor.a = 0f;
            
            _icon.color = _disabledColor;
        }

        public void SetIcon(Sprite sprite)
        {
            // A null sprite clears the slot and makes it transparent.
            if (sprite == null)
            {
                _icon.color = _disabledColor;
                _icon.sprite = null;
                return;
            }
            
            _icon.color = Color.white;
            _icon.sprite = sprite;
        }
        
        public void Select()
        {
            _selectHover.gameObject.SetActive(true);
        }

        public void Deselect()
        {
            _selectHover.gameObject.SetActive(false);
        }
    }
}
