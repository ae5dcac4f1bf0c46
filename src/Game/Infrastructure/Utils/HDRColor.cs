using System;
using UnityEngine;

namespace Game.Infrastructure.Utils
{
    /// <summary>
    /// A color whose channels may go above 1, for emissive material properties.
    /// </summary>
    [Serializable]
    public class HDRColor
    {
        public Color Color;
    }
}
