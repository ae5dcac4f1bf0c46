/*
 * Plays facial emotion animations on a networked player and shows them on every client. A Play
 * method sends a trigger hash and the configured duration to the server by command, which relays
 * them by ClientRpc; each client then sets the animator trigger and runs a coroutine that raises
 * the emotion layer weight to 1, holds it for the duration, and lowers it back to 0. Only the
 * local player's object wires three of the emotions to input events, and unhooks them on destroy.
 */
using System.Collections;
using Game.Infrastructure.Core.Input;
using Game.Infrastructure.Injection;
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Player.Animations
{
    public class PlayerEmotionsAnimator : NetworkBehaviour
    {
        [SerializeField] private int _emotionLayerIndex = 1;
        [SerializeField] private float _transitionSpeed = 5f;
        [SerializeField] private float _durationEmotion = 3f;
        [SerializeField] private Animator _animator;

        /// <summary>
        /// Trigger names are hashed once so SetTrigger avoids string lookups on each call.
        /// </summary>
        private readonly int _angryHash = Animator.StringToHash("ToAngry");
        private readonly int _crazyHash = Animator.StringToHash("ToCrazy");
        private readonly int _happyHash = Animator.StringToHash("ToHappy");
        private readonly int _sadHash = Animator.StringToHash("ToSad");
        private readonly int _scaredHash = Animator.StringToHash("ToScared");
        private readonly int _sleepyHash = Animator.StringToHash("ToSleepy");

        private Coroutine _weightCoroutine;

        [ContextMenu("Play Angry")]
        public void PlayAngry()
        {
            // Mirror commands go out by default only from the client that owns this object, so the
            // Play methods are meant for the local player.
            CmdPlayEmotion(_angryHash, _durationEmotion);
        }

        [ContextMenu("Play Crazy")]
        public void PlayCrazy()
        {
            CmdPlayEmotion(_crazyHash, _durationEmotion);
        }

        public void PlayHappy()
        {
            CmdPlayEmotion(_happyHash, _durationEmotion);
        }

        public void PlaySad()
        {
            CmdPlayEmotion(_sadHash, _durationEmotion);
        }

        public void PlayScared()
        {
            CmdPlayEmotion(_scaredHash, _durationEmotion);
        }

        public void PlaySleepy()
        {
            CmdPlayEmotion(_sleepyHash, _durationEmotion);
        }

        private void Start()
        {
            // Only the owning client's object hooks input, so a key press on one machine plays an
            // emotion only on that machine's player.
            if (!isLocalPlayer) return;

            var input = ServiceLocator.G.Get<IInputSystem>();

            if (input != null)
            {
                input.PlayerEmotion1 += PlayCrazy;
                input.PlayerEmotion2 += PlaySleepy;
                input.PlayerEmotion3 += PlayScared;
            }
        }

        [Command]
        private void CmdPlayEmotion(int triggerHash, float duration)
        {
            RpcPlayEmotion(triggerHash, duration);
        }

        [ClientRpc]
        private void RpcPlayEmotion(int triggerHash, float duration)
        {
            _animator.SetTrigger(triggerHash);

            // A new emotion restarts the cycle from the layer's current weight, so an emotion
            // during the hold resets the hold timer instead of stacking.
            if (_weightCoroutine != null)
                StopCoroutine(_weightCoroutine);

            _weightCoroutine = StartCoroutine(HandleEmotionWeight(duration));
        }

        private IEnumerator HandleEmotionWeight(float duration)
        {
            var animator = _animator;

            while (animator.GetLayerWeight(_emotionLayerIndex) < 1f)
            {
                // MoveTowards changes the weight by at most _transitionSpeed per second; with 5 a
                // full fade from 0 to 1 takes about 0.2 seconds.
                float newWeight = Mathf.MoveTowards(animator.GetLayerWeight(_emotionLayerIndex), 1f,
                    Time.deltaTime * _transitionSpeed);

                animator.SetLayerWeight(_emotionLayerIndex, newWeight);
                yield return null;
            }

            animator.SetLayerWeight(_emotionLayerIndex, 1f);

            // WaitForSeconds counts scaled time, so the hold stretches when Time.timeScale is
            // lowered.
            yield return new WaitForSeconds(duration);

            while (animator.GetLayerWeight(_emotionLayerIndex) > 0f)
            {
                float newWeight = Mathf.MoveTowards(animator.GetLayerWeight(_emotionLayerIndex), 0f,
                    Time.deltaTime * _transitionSpeed);
                animator.SetLayerWeight(_emotionLayerIndex, newWeight);
                yield return null;
            }

            animator.SetLayerWeight(_emotionLayerIndex, 0f);
            // Cleared so a later RpcPlayEmotion does not try to stop a finished coroutine.
            _weightCoroutine = null;
        }

        private void OnDestroy()
        {
            // Mirrors Start: only the local player subscribed, so only it unsubscribes.
            if (!isLocalPlayer) return;

            var input = ServiceLocator.G.Get<IInputSystem>();

            if (input != null)
            {
                input.PlayerEmotion1 -= PlayCrazy;
                input.PlayerEmotion2 -= PlaySleepy;
                input.PlayerEmotion3 -= PlayScared;
            }
        }
    }
}
