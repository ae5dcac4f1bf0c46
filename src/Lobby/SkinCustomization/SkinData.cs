using System;

namespace Game.Infrastructure.Core.Lobby.SkinCustomization
{
    /// <summary>
    /// Choice indices of the skin. A struct, so a first run with no save reads all zeros.
    /// </summary>
    [Serializable]
    public struct SkinData
    {
        public int Head;
        public int HeadColor;
        public int BodyColorMain;
    }
}
