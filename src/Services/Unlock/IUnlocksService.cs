using Game.Infrastructure.Injection.ServiceLocator;
using R3;

namespace Game.Infrastructure.Core.Services.Unlock
{
    public interface IUnlocksService : IService
    {
        /// <summary>
        /// Ids unlocked after subscription; the current set is read through IsUnlocked.
        /// </summary>
        Observable<int> OnItemUnlocked { get; }

        bool IsUnlocked(int id);
        void Unlock(int id);
    }
}
