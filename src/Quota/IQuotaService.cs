/*
 * A service contract exposing quota events, the current quota, the remaining days and an
 * Initialize call.
 */
using System;
using Game.Infrastructure.Injection.ServiceLocator;

namespace Game.Infrastructure.Core.Quota
{
    public interface IQuotaService : IService
    {
        event Action NewQuota;
        event Action ClientNewQuota;
        event Action ClientExpired;
        event Action Lose;
        event Action ClientLose;
        event Action<int> DayPassed;

        int CurrentQuota { get; }
        int RemainingDays { get; }

        void Initialize();
    }
}
