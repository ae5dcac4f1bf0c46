using System.Collections.Generic;
using Game.Infrastructure.Core.Interactions.World.Actions.Base;
using UnityEngine;

namespace Game.Infrastructure.Core.Interactions.World.Actions.Boombox
{
    /// <summary>
    /// Plays the track the boombox state names while it is playing; the index wraps around the
    /// track list.
    /// </summary>
    public class BoomboxVisuals : ItemVisuals
    {
        [SerializeField] private AudioSource _audioSource;
        [SerializeField] private List<AudioClip> _tracks;

        public override void UpdateData(byte[] data)
        {
            if (_audioSource == null)
                return;

            var state = ItemStateData.Deserialize<BoomboxData>(data);

            if (!state.IsPlaying || _tracks == null || _tracks.Count == 0)
            {
                _audioSource.Stop();
                return;
            }

            var clip = _tracks[(state.TrackIndex % _tracks.Count + _tracks.Count) % _tracks.Count];

            // The same track keeps playing on unrelated state changes instead of restarting.
            if (_audioSource.clip == clip && _audioSource.isPlaying)
                return;

            _audioSource.clip = clip;
            _audioSource.loop = true;
            _audioSource.Play();
        }
    }
}
