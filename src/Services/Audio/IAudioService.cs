using System.Threading;
using Game.Infrastructure.Injection.ServiceLocator;
using UnityEngine;

namespace Game.Infrastructure.Core.Services.Audio
{
    public interface IAudioService : IService
    {
        /// <summary>
        /// Applies the saved volumes; called once the settings are loaded.
        /// </summary>
        void Load();

        void PlayMusic(AudioClip clip, bool loop);
        void StopMusic();
        void PlayAmbient(AudioClip clip, float fadeTime);
        void StopAmbient(float fadeTime);

        /// <summary>
        /// One-shot at a world position; cancelling the token stops it early.
        /// </summary>
        void PlaySfx(AudioClip clip, Vector3 position, float volume = 1f, CancellationToken token = default);
    }
}
