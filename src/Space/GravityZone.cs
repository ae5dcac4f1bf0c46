using Game.Infrastructure.Core.Space.SpaceStation.Generation;
using R3;
using UnityEngine;

namespace Game.Infrastructure.Core.Space
{
    /// <summary>
    /// A trigger volume that gives gravity while Enabled. Inside a station room it follows the
    /// room's power, so repairing the room gives it gravity; anywhere else it is always on.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public class GravityZone : MonoBehaviour
    {
        public bool Enabled { get; private set; } = true;

        private void Awake()
        {
            var room = GetComponentInParent<SpaceStationRoom>();

            if (room != null)
                room.IsPowered.Subscribe(powered => Enabled = powered).RegisterTo(destroyCancellationToken);
        }
    }
}
