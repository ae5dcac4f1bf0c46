using Game.Infrastructure.Core.Input;
using Game.Infrastructure.Steamworks;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Infrastructure.Core.UI.Player
{
    /// <summary>
    /// Shown when the run is lost; its button leaves the lobby, back to the main menu.
    /// </summary>
    public class LosePanel : MonoBehaviour
    {
        [SerializeField] private GameObject _panel;
        [SerializeField] private Button _leaveButton;

        private void Start()
        {
            _leaveButton.onClick.AddListener(Leave);
        }

        public void Show()
        {
            _panel.SetActive(true);
            ServiceLocator.G.Get<IInputSystem>().SwitchToUI();
        }

        private void Leave()
        {
            ServiceLocator.G.Get<ILobby>().LeaveLobby();
        }

        private void OnDestroy()
        {
            _leaveButton.onClick.RemoveListener(Leave);
        }
    }
}
