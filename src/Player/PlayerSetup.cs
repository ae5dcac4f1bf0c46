/*
 * On each client, turns off the player camera object on every player other than the local one, so
 * each client renders only through its own player's camera.
 */
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Player
{
    public class PlayerSetup : NetworkBehaviour
    {
        [SerializeField] private GameObject _playerCameraObject;

        public override void OnStartClient()
        {
            base.OnStartClient();
            
            if (isLocalPlayer == false && _playerCameraObject != null)
            {
                _playerCameraObject.SetActive(false);
            }
        }
    }
}
