/*
 * Shows the tablet page that matches the item's serialized state by swapping a texture on one
 * material of the screen renderer. If there are no pages or no renderer, updates do nothing. Null
 * or empty state means counter 0.
 */
using System.Collections.Generic;
using Game.Infrastructure.Core.Interactions.World.Actions.Base;
using Game.Infrastructure.Core.Interactions.World.Actions.Tablet;
using UnityEngine;

namespace Game.Infrastructure.Core.Interactions.World.Actions.Tablet
{
    public class TabletVisuals : ItemVisuals
    {
        [SerializeField] private Renderer _screenRenderer;
        [SerializeField] private int _materialIndex;
        [SerializeField] private string _texturePropertyName;
        [SerializeField] private List<Texture> _pages;

        public override void UpdateData(byte[] state)
        {
            if (_pages == null || _pages.Count == 0 || _screenRenderer == null)
                return;

            var pageCounter = 0;
            if (state != null && state.Length > 0)
            {
                var data = ItemStateData.Deserialize<TabletData>(state);
                pageCounter = data.PageCounter;
            }

            // Wraps any counter into range, negative values included. With 3 pages, -1 gives (-1 +
            // 3) % 3 = 2, and 4 gives (1 + 3) % 3 = 1.
            var index = (pageCounter % _pages.Count + _pages.Count) % _pages.Count;
            _screenRenderer.materials[_materialIndex].SetTexture(_texturePropertyName, _pages[index]);
        }
    }
}
