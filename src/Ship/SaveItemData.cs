/*
 * Pairs an integer id with a raw byte array for serialization.
 */
using System;

namespace Game.Infrastructure.Core.Ship
{
    [Serializable]
    public class SaveItemData
    {
        public int Id;
        public byte[] Data;
    }
}
