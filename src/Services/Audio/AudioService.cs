/*
 * Plays music, one looping ambient track and positioned one-shot sounds. Load subscribes to the
 * master, music and sfx volume settings, and each change reapplies the volumes. Ambient volume is
 * a fade level from 0 to 1 driven by one coroutine at a time, multiplied by master and sfx.
 * One-shots reuse any pooled source that is not playing, or add a new 3D source. A per-source play
 * counter lets a cancellation token stop only the play it was given for.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Game.Infrastructure.Core.Services.Settings;
using Game.Infrastructure.Injection.ServiceLocator;
using R3;
using UnityEngine;

namespace Game.Infrastructure.Core.Services.Audio
{
    /// <summary>
    /// Music, a fading ambient loop and positioned one-shot sounds from a pool of sources.
    /// Music plays at Master x Music, ambient and sounds at Master x Sfx.
    /// </summary>
    public class AudioService : MonoBehaviour, IAudioService, IService
    {
        [SerializeField] private AudioSource _musicSource;
        [SerializeField] private AudioSource _ambientSource;

        /// <summary>
        /// The pool only grows; sources are reused, never removed.
        /// </summary>
        private readonly List<AudioSource> _sfxSources = new List<AudioSource>();
        /// <summary>
        /// Counts plays on each source, so a late cancel can tell whether the source has since been
        /// reused.
        /// </summary>
        private readonly Dictionary<AudioSource, int> _sfxPlays = new Dictionary<AudioSource, int>();
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        private float _master = 1f;
        private float _music = 1f;
        private float _sfx = 1f;
        /// <summary>
        /// Fade level of the ambient track, from 0 to 1, multiplied into its volume.
        /// </summary>
        private float _ambientLevel;
        private Coroutine _ambientFade;

        public void Load()
        {
            var settings = ServiceLocator.G.Get<ISettingsService>();
            settings.Audio.MasterVolume.Subscribe(v => { _master = v; ApplyVolumes(); }).AddTo(_subscriptions);
            settings.Audio.MusicVolume.Subscribe(v => { _music = v; ApplyVolumes(); }).AddTo(_subscriptions);
            settings.Audio.SfxVolume.Subscribe(v => { _sfx = v; ApplyVolumes(); }).AddTo(_subscriptions);
        }

        public void PlayMusic(AudioClip clip, bool loop)
        {
            // The same clip that is already playing is not restarted; only loop changes would need
            // a stop first.
            if (_musicSource.clip == clip && _musicSource.isPlaying)
                return;

            _musicSource.clip = clip;
            _musicSource.loop = loop;
            ApplyVolumes();
            _musicSource.Play();
        }

        public void StopMusic()
        {
            _musicSource.Stop();
        }

        public void PlayAmbient(AudioClip clip, float fadeTime)
        {
            // A new clip, or a stopped one, starts from silence; otherwise the fade continues from
            // the current level.
            if (_ambientSource.clip != clip || !_ambientSource.isPlaying)
            {
                _ambientSource.clip = clip;
                _ambientSource.loop = true;
                _ambientLevel = 0f;
                ApplyVolumes();
                _ambientSource.Play();
            }

            FadeAmbient(1f, fadeTime);
        }

        public void StopAmbient(float fadeTime)
        {
            FadeAmbient(0f, fadeTime);
        }

        public void PlaySfx(AudioClip clip, Vector3 position, float volume = 1f, CancellationToken token = default)
        {
            if (clip == null || token.IsCancellationRequested)
                return;

            var source = GetFreeSfxSource();
            source.transform.position = position;
            source.clip = clip;
            source.loop = false;
            // Example: volume 0.5 with master 0.8 and sfx 0.5 gives 0.2; the volume is fixed at
            // play time, so later setting changes skip sounds already playing.
            source.volume = Mathf.Clamp01(volume) * _master * _sfx;
            source.Play();

            // Each play gets a new number on its source for StopOnCancelAsync to compare against.
            int play = _sfxPlays[source] + 1;
            _sfxPlays[source] = play;

            // A default token can never be cancelled, so no watcher is started for it.
            if (token.CanBeCanceled)
                StopOnCancelAsync(source, play, clip.length, token).Forget();
        }

        private async UniTaskVoid StopOnCancelAsync(AudioSource source, int play, float length, CancellationToken token)
        {
            // Waits the clip's length; a cancel before then stops the sound, and after it the clip
            // has already ended on its own.
            bool cancelled = await UniTask.Delay(TimeSpan.FromSeconds(length), cancellationToken: token).SuppressCancellationThrow();

            // Only the play this token belongs to is stopped, not a later one on the same source.
            if (cancelled && source != null && _sfxPlays[source] == play)
                source.Stop();
        }

        private AudioSource GetFreeSfxSource()
        {
            // The first source that is not playing is reused; if all are busy, a new one is
            // created.
            foreach (var source in _sfxSources)
            {
                if (source != null && !source.isPlaying)
                    return source;
            }

            var sourceObject = new GameObject("Sfx");
            sourceObject.transform.SetParent(transform);
            var created = sourceObject.AddComponent<AudioSource>();
            // New sources are fully 3D, so the position set in PlaySfx affects how they sound.
            created.spatialBlend = 1f;
            _sfxSources.Add(created);
            _sfxPlays[created] = 0;
            return created;
        }

        private void FadeAmbient(float target, float fadeTime)
        {
            // A new fade replaces the running one and starts from whatever level that one reached.
            if (_ambientFade != null)
                StopCoroutine(_ambientFade);

            _ambientFade = StartCoroutine(FadeAmbientRoutine(target, fadeTime));
        }

        private IEnumerator FadeAmbientRoutine(float target, float fadeTime)
        {
            float start = _ambientLevel;
            // Example: over a fade of 2 seconds from 0 to 1, the level at t = 0.5 is 0.25; a
            // fadeTime of zero or less skips the loop and jumps to the target.
            for (float t = 0f; t < fadeTime; t += Time.deltaTime)
            {
                _ambientLevel = Mathf.Lerp(start, target, t / fadeTime);
                ApplyVolumes();
                yield return null;
            }

            _ambientLevel = target;
            ApplyVolumes();
            // Fading out to 0 also stops the track, so the next PlayAmbient restarts it from
            // silence.
            if (target <= 0f)
                _ambientSource.Stop();

            _ambientFade = null;
        }

        private void ApplyVolumes()
        {
            if (_musicSource != null)
                _musicSource.volume = _master * _music;
            if (_ambientSource != null)
                _ambientSource.volume = _ambientLevel * _master * _sfx;
        }

        private void OnDestroy()
        {
            _subscriptions.Dispose();
        }
    }
}
