namespace Game.Infrastructure.Core.Player.Minigames
{
    /// <summary>
    /// A repairable turned by the screw minigame; the owner's client reports each turn.
    /// </summary>
    public interface IRotaryMinigameTarget
    {
        void AddProgressFromClient(float amountToAdd);
    }
}
