using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Networks.Messages
{
    /// <summary>
    /// Server to clients: play the clip keyed SoundHash in the item's audio config at Position.
    /// </summary>
    public struct PlayItemSfxMessage : NetworkMessage
    {
        public int ItemId;
        public int SoundHash;
        public float Volume;
        public Vector3 Position;
    }
}
