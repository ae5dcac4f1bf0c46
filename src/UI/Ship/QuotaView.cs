/*
 * Shows the quota and the remaining days on every client. The server gets IQuotaService from
 * G.Get, subscribes to its NewQuota and DayPassed events and copies the values into two SyncVars.
 * Mirror replicates those, and their hooks rewrite the texts. OnStopServer removes the same two
 * handlers that OnStartServer added.
 */
using Cysharp.Threading.Tasks;
using Game.Infrastructure.Core.Quota;
using Game.Infrastructure.Injection.ServiceLocator;
using Mirror;
using TMPro;
using UnityEngine;

namespace Game.Infrastructure.Core.UI.Ship
{
    public class QuotaView : NetworkBehaviour
    {
        [SerializeField] private TMP_Text _quotaText;
        [SerializeField] private TMP_Text _dayRemainingText;
        
        private IQuotaService _quotaService;

        [SyncVar(hook = nameof(OnQuotaChanged))]
        private int _quota;
        
        [SyncVar(hook = nameof(OnDaysChanged))] 
        private int _dayRemaining;

        public override void OnStartServer()
        {
            _quotaService = G.Get<IQuotaService>();

            _quotaService.NewQuota += SetQuota;
            _quotaService.DayPassed += SetDays;
            
            // Fills both SyncVars at once, so clients see values before the first event fires.
            SetQuota();
        }

        public override void OnStopServer()
        {
            _quotaService.NewQuota -= SetQuota;
            _quotaService.DayPassed -= SetDays;
        }
        
        public override void OnStartClient()
        {
            // SyncVar hooks do not fire for the initial state, so both texts are drawn by hand.
            OnQuotaChanged(0, _quota);
            OnDaysChanged(0, _dayRemaining);
        }

        [Server]
        private void SetQuota()
        {
            _quota = _quotaService.CurrentQuota;
            _dayRemaining = _quotaService.RemainingDays;
        }

        [Server]
        private void SetDays(int _)
        {
            _dayRemaining = _quotaService.RemainingDays;
        }

        private void OnDaysChanged(int _, int dayRemaining)
        {
            _dayRemainingText.text = $"{dayRemaining}";
        }
        
        private void OnQuotaChanged(int _, int currentQuota)
        {
            // For example, a quota of 300 is shown as "300$".
            _quotaText.text = $"{currentQuota}$";
        }
    }
}
