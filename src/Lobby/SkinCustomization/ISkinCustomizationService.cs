/*
 * Service that reads and stores the player's SkinData choice indices.
 */
using Game.Infrastructure.Injection.ServiceLocator;

namespace Game.Infrastructure.Core.Lobby.SkinCustomization
{
    public interface ISkinCustomizationService : IService
    {
        SkinData GetSkinData();
        void SetSkinData(SkinData skinData);
    }
}
