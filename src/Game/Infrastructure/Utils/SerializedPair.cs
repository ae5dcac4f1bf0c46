using System;

namespace Game.Infrastructure.Utils
{
    /// <summary>
    /// A key and value the inspector can show, for lists that stand in for dictionaries.
    /// </summary>
    [Serializable]
    public class SerializedPair<TKey, TValue>
    {
        public TKey Key;
        public TValue Value;
    }
}
