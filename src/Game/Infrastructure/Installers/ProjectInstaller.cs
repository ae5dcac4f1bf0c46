/*
 * Registers the services that last for the whole project. Skin customization, the Steam lobby,
 * input and settings are constructed here, while audio comes from the inspector.
 */
using Game.Infrastructure.Core.Input;
using Game.Infrastructure.Core.Lobby.SkinCustomization;
using Game.Infrastructure.Core.Services.Audio;
using Game.Infrastructure.Core.Services.Settings;
using Game.Infrastructure.Injection;
using Game.Infrastructure.Steamworks;
using R3;
using UnityEngine;

namespace Game.Infrastructure.Installers
{
    public class ProjectInstaller : MonoInstaller
    {
        [SerializeField] private AudioService _audioService;

        public override void InstallBindings()
        {
            Container.Register<ISkinCustomizationService>(new SkinCustomizationService());
            // Registered as ILobby, the key TestMainMenuView looks up when hosting.
            Container.Register<ILobby>(new SteamLobby());
            Container.Register<IInputSystem>(new InputSystem());
            Container.Register<ISettingsService>(new SettingsService());
            Container.Register<IAudioService>(_audioService);
        }
    }
}
