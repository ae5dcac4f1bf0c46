using System;
using Game.Infrastructure.Core.Interactions.World;
using UnityEngine;

namespace Game.Infrastructure.Core.Items.RepairableItems.Hole
{
    /// <summary>
    /// The patch shown on a hole when it was mended with ItemData.
    /// </summary>
    [Serializable]
    public class PatchVisual
    {
        public GameObject VisualPrefab;
        public ItemData ItemData;
    }
}
