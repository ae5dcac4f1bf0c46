/*
 * Marks a room doorway as connected or not: the server sets the synced flag and swaps wall for
 * door, and each client applies the same swap from the flag when it starts. Editor gizmos show
 * green when connected, red otherwise.
 */
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Space.SpaceStation.Generation
{
    public class SpaceStationRoomAnchor : NetworkBehaviour
    {
        [SyncVar]
        public bool IsConnected;

        [SerializeField] private GameObject _wall;
        [SerializeField] private GameObject _door;

        [Server]
        public void SetConnected(bool isConnected)
        {
            IsConnected = isConnected;
            _wall.SetActive(!isConnected);
            _door.SetActive(isConnected);
        }

        public override void OnStartClient()
        {
            _wall.SetActive(!IsConnected);
            _door.SetActive(IsConnected);
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = IsConnected ? Color.green : Color.red;
            Gizmos.DrawSphere(transform.position, 0.3f);
            Gizmos.DrawRay(transform.position, transform.forward * 1.5f);
        }
    }
}
