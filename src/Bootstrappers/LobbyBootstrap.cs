/*
 * Boots the lobby with no setup beyond the base class log.
 */
namespace Game.Infrastructure.Core.Bootstrappers
{
    public class LobbyBootstrap : BaseBootstrap
    {
        protected override void Boot()
        {

        }
    }
}
