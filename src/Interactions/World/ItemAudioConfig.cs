/*
 * Maps an item's sound names to audio clips, looked up by the integer hash of each name. The
 * lookup table is built on the first GetClip call and never rebuilt, so later changes to the sound
 * list are not seen. An unknown hash is logged and returns null, which WorldItem.RpcPlaySound
 * checks for.
 */
using System.Collections.Generic;
using Game.Infrastructure.Utils;
using UnityEngine;

namespace Game.Infrastructure.Core.Interactions.World
{
    [CreateAssetMenu(fileName = "ItemAudioConfig", menuName = "Configs/Items/ItemAudioConfig")]
    public class ItemAudioConfig : ScriptableObject
    {
        [SerializeField] private SoundEntry[] _sounds;
        private Dictionary<int, AudioClip> _clipCache;

        public AudioClip GetClip(int soundHash)
        {
            if (_clipCache == null) BuildCache();

            if (_clipCache.TryGetValue(soundHash, out var clip))
                return clip;

            this.LogError($"Audio clip with hash {soundHash} not found in config {name}!");
            return null;
        }

        private void BuildCache()
        {
            _clipCache = new Dictionary<int, AudioClip>();
            // A null sound list leaves the cache empty, so every lookup logs an error.
            if (_sounds == null) return;

            foreach (var s in _sounds)
            {
                var hash = Animator.StringToHash(s.Name);
                // When names repeat, the first entry's clip is kept.
                if (!_clipCache.ContainsKey(hash))
                    _clipCache.Add(hash, s.Clip);
            }
        }

        [System.Serializable]
        public struct SoundEntry
        {
            public string Name;
            public AudioClip Clip;
        }
    }
}
