/*
 * A main-menu test view whose host button looks up the ILobby service when clicked and asks it to
 * host a friends-only Steam lobby.
 */
using Game.Infrastructure.Injection.ServiceLocator;
using Game.Infrastructure.Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Steamworks;

namespace Game.Infrastructure.Core.UI
{
    public class TestMainMenuView : MonoBehaviour
    {
        [SerializeField] private Button _hostButton;

        private void Start()
        {
            _hostButton.onClick.AddListener(() =>
            {
                G.Get<ILobby>().HostLobby(ELobbyType.k_ELobbyTypeFriendsOnly);
            });
        }
    }
}
