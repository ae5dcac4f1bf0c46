/*
 * Sets up the main menu when booted: input is switched to UI mode, ambient audio is stopped with a
 * one-second argument, and the assigned menu music starts playing.
 */
using Game.Infrastructure.Core.Services.Audio;
using Game.Infrastructure.Core.Input;
using Game.Infrastructure.Injection;
using UnityEngine;

namespace Game.Infrastructure.Core.Bootstrappers
{
    public class MainMenuBootstrap : BaseBootstrap
    {
        [SerializeField] private AudioClip _mainMenuMusic;
        
        protected override void Boot()
        {
            ServiceLocator.G.Get<IInputSystem>().SwitchToUI();

            var audioSystem = ServiceLocator.G.Get<IAudioService>();
            audioSystem.StopAmbient(1f);
            audioSystem.PlayMusic(_mainMenuMusic, true);
        }
    }
}
