using System;
using System.Collections.Generic;

namespace Game.Infrastructure.Core.Ship
{
    /// <summary>
    /// The ship's save file: the items that were aboard when it was saved.
    /// </summary>
    [Serializable]
    public class ShipData
    {
        public List<SaveItemData> Items = new List<SaveItemData>();
    }
}
