using Game.Infrastructure.Core.Player;
using UnityEngine;

namespace Game.Infrastructure.Core.Interactions
{
    /// <summary>
    /// Something the player aims at and holds Interact on for HoldTime seconds; the server then
    /// calls Interact.
    /// </summary>
    public interface IInteractable
    {
        GameObject GameObject { get; }
        float HoldTime { get; }

        void Interact(SteamPlayer player);
        string GetHint();
    }
}
