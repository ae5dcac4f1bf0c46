/*
 * Shows a panel with the reason text from a rejected game connection and hides it again when the
 * apply button is pressed. Start hides the panel and wires the button's click to Hide, and
 * OnDestroy removes that listener.
 */
using Game.Infrastructure.Networks.Messages;
using UnityEngine;
using UnityEngine.UI;
using Mirror;
using TMPro;

namespace Game.Infrastructure.Core.UI.MessageHandler
{
    public class NetworkMessageHandler : MonoBehaviour
    {
        [SerializeField] private RectTransform _panel;
        [SerializeField] private TMP_Text _messageText;
        [SerializeField] private Button _applyButton;

        private void Start()
        {
            Hide();
            
            _applyButton.onClick.AddListener(Hide);
        }
        
        public void HandleReject(GameConnectionRejectMessage message)
        {
            Show(message);
        }
        
        private void Show(GameConnectionRejectMessage message)
        {
            _panel.gameObject.SetActive(true);

            _messageText.text = message.Reason;
        }

        private void Hide()
        {
            _panel.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            _applyButton.onClick.RemoveListener(Hide);
        }
    }
}
