/*
 * Turns the alarm light on when the quota service raises ClientExpired on this client. Nothing
 * here turns it off again.
 */
using Game.Infrastructure.Core.Quota;
using Game.Infrastructure.Injection.ServiceLocator;
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Views
{
    public class ShipAlarmLightView : NetworkBehaviour
    {
        [SerializeField] private GameObject _alarmLight;
        
        public override void OnStartClient()
        {
            G.Get<IQuotaService>().ClientExpired += OnExpired;
        }

        private void OnExpired()
        {
            _alarmLight.SetActive(true);
        }

        public override void OnStopClient()
        {
            try
            {
                // Any exception from the lookup or the unsubscribe is swallowed, so stopping the
                // client goes on even if the service is gone.
                G.Get<IQuotaService>().ClientExpired -= OnExpired;
            }
            catch { }
        }
    }
}
