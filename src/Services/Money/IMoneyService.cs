/*
 * Money and tickets are read-only reactive values here; this interface changes them by adding, by
 * a checked ticket decrease, by taking all the money, or by clearing the save.
 */
using Game.Infrastructure.Injection.ServiceLocator;
using R3;

namespace Game.Infrastructure.Core.Services.Money
{
    public interface IMoneyService : IService
    {
        ReadOnlyReactiveProperty<int> Money { get; }
        ReadOnlyReactiveProperty<int> Tickets { get; }

        void AddMoney(int amount);
        void AddTickets(int amount);
        bool TryDecreaseTickets(int amount);

        /// <summary>
        /// Takes the whole balance, leaving zero.
        /// </summary>
        int RemoveMoney();

        void ClearSave();
    }
}
