/*
 * Holds the quota tuning values and computes the quota owed at a given quota number.
 */
using UnityEngine;

namespace Game.Infrastructure.Core.Quota
{
    [CreateAssetMenu(fileName = "QuotaConfig", menuName = "Configs/Quota/QuotasConfig")]
    public class QuotasConfig : ScriptableObject
    {
        [field: SerializeField] public int FirstQuota { get; private set; }
        [field: SerializeField] public int Days { get; private set; }
        [field: SerializeField] public float DepositLoseDelay { get; private set; }
        [field: SerializeField] public float AfterDeathDelay { get; private set; }
        [field: SerializeField] public AnimationCurve MultiplierProgression { get; private set; }
        [field: SerializeField] public int DollarsPerTicket { get; private set; } = 50;

        public int GetQuota(int number)
        {
            int result = FirstQuota;

            for (int i = 0; i < number; i++)
            {
                // Each step adds FirstQuota times the curve value at i, truncated to an integer,
                // so a curve value under 1 adds nothing. Example: with FirstQuota 100 and the
                // curve at 1 for 0 and 1.5 for 1, GetQuota(2) is 100 + 100 + 100 = 300, and number
                // 0 gives FirstQuota.
                result += FirstQuota * (int)MultiplierProgression.Evaluate(i);
            }
            
            return result;
        }
    }
}
