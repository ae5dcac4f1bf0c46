using System;
using UnityEngine;

namespace Game.Infrastructure.Core.Player.Animations
{
    /// <summary>
    /// A jaw bone and the local euler angles it moves between as the voice gets louder.
    /// </summary>
    [Serializable]
    public class FishJawConfig
    {
        public Transform JawBone;
        public Vector3 ClosedRotation;
        public Vector3 OpenRotation;
    }
}
