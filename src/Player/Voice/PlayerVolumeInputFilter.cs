using UnityEngine;

namespace Game.Infrastructure.Core.Player.Voice
{
    /// <summary>
    /// The gain applied to the local microphone's samples.
    /// </summary>
    public class PlayerVolumeInputFilter : MonoBehaviour
    {
        [SerializeField] private float _volume = 1f;

        public void ChangeVolume(float volume)
        {
            _volume = Mathf.Max(0f, volume);
        }
    }
}
