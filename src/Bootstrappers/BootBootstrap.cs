/*
 * Moves on from the boot scene to the next scene in build order, then switches input to UI and
 * loads settings and audio.
 */
using Game.Infrastructure.Core.Input;
using Game.Infrastructure.Core.Services.Audio;
using Game.Infrastructure.Core.Services.Settings;
using Game.Infrastructure.Injection;
using UnityEngine.SceneManagement;

namespace Game.Infrastructure.Core.Bootstrappers
{
    public class BootBootstrap : BaseBootstrap
    {
        protected override void Boot()
        {
            // The scene load finishes in a later frame, so the service calls below still run
            // during this one.
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
            ServiceLocator.G.Get<IInputSystem>().SwitchToUI();
            
            ServiceLocator.G.Get<ISettingsService>().Load();
            ServiceLocator.G.Get<IAudioService>().Load();
        }
    }
}
