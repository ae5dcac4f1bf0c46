using System;
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Player.Charge
{
    /// <summary>
    /// The suit's charge, 0 to 100, starting full; the player is dead at 0.
    /// </summary>
    public class PlayerCharge : NetworkBehaviour
    {
        public const float MaxCharge = 100f;

        /// <summary>
        /// Server side: a player's charge has just reached 0.
        /// </summary>
        public static event Action<PlayerCharge> ServerDied;

        public event Action<float> ClientChargeChanged;

        [SyncVar(hook = nameof(OnChargeChanged))]
        private float _charge = MaxCharge;

        public float Charge => _charge;
        public bool IsDead => _charge <= 0f;

        [Server]
        public void DecreaseCharge(float amount)
        {
            if (IsDead || amount <= 0f) return;

            _charge = Mathf.Max(0f, _charge - amount);

            if (IsDead)
                ServerDied?.Invoke(this);
        }

        [Server]
        public void Restore()
        {
            _charge = MaxCharge;
        }

        private void OnChargeChanged(float oldValue, float newValue)
        {
            ClientChargeChanged?.Invoke(newValue);
        }
    }
}
