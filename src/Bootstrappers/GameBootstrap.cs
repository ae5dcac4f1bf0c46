/*
 * Prepares a gameplay scene: every peer switches input to gameplay and stops music, and the quota
 * service initializes only where a Mirror server is active.
 */
using Game.Infrastructure.Core.Input;
using Game.Infrastructure.Core.Quota;
using Game.Infrastructure.Core.Services.Audio;
using Game.Infrastructure.Injection;
using Mirror;

namespace Game.Infrastructure.Core.Bootstrappers
{
    public class GameBootstrap : BaseBootstrap
    {
        protected override void Boot()
        {
            ServiceLocator.G.Get<IInputSystem>().SwitchToGameplay();
            ServiceLocator.G.Get<IAudioService>().StopMusic();
            if (NetworkServer.active)
                ServiceLocator.G.Get<IQuotaService>().Initialize();
        }
    }
}
