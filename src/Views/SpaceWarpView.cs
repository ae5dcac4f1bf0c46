/*
 * Ramps a VFX warp effect and a set of cylinder materials between 0 and 1. Play and Stop both
 * restart a single coroutine that steps a raw amount by _rate per second. SetAmount writes that
 * amount to the effect scaled by _effectMultiplier, and unscaled to each cylinder's _Active
 * property. Stopping ramps the amount down, then sets the effect value to 0 and stops the effect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;

namespace Game.Infrastructure.Core.Views
{
    public class SpaceWarpView : MonoBehaviour
    {
        [SerializeField] private VisualEffect _warpEffect;
        [SerializeField] private List<MeshRenderer> _cylinderRenderers;
        [SerializeField] private float _rate;
        [SerializeField] private float _effectMultiplier;
        
        private bool _warpActive;

        private const string WarpAmountKey = "WarpAmount";
        private static readonly int ActiveCylinderKey = Shader.PropertyToID("_Active");

        private Coroutine _warpCoroutine;
        
        [ContextMenu("Play")]
        public void Play()
        {
            Toggle(true);
        }

        [ContextMenu("Stop")]
        public void Stop()
        {
            Toggle(false);
        }

        private void Toggle(bool active)
        {
            // Only one ramp runs at a time, so toggling mid-ramp cancels the one that is running.
            if (_warpCoroutine != null)
                StopCoroutine(_warpCoroutine);
            
            _warpActive = active;
            _warpCoroutine = StartCoroutine(ActivateParticles());
        }

        private IEnumerator ActivateParticles()
        {
            // The effect holds the multiplied value; the ramp runs on the raw amount and starts from
            // the current one, so reversing mid-ramp continues smoothly.
            var amount = _warpEffect.GetFloat(WarpAmountKey) / _effectMultiplier;

            if (_warpActive)
            {
                _warpEffect.Play();
                
                // With _rate 0.5, a ramp from 0 takes about two seconds, and the last step can
                // pass 1: for example, 0.98 plus a step of 0.05 gives 1.03.
                while (amount < 1f && _warpActive)
                {
                    amount += _rate * Time.deltaTime;
                    SetAmount(amount);
                    yield return null;
                }
            }
            else
            {
                // This loop does not check _warpActive; a new Play ends it through Toggle's
                // StopCoroutine instead.
                while (amount > 0f)
                {
                    amount -= _rate * Time.deltaTime;
                    SetAmount(amount);
                    yield return null;
                }
                
                // The last decrement can take the amount below zero, so the effect value is set to
                // exactly 0 before stopping.
                _warpEffect.SetFloat(WarpAmountKey, 0f);
                _warpEffect.Stop();
            }
        }

        private void SetAmount(float amount)
        {
            _warpEffect.SetFloat(WarpAmountKey, amount * _effectMultiplier);
            // Reading r.material gives each renderer its own material instance, so the value is
            // set per renderer and not on the shared asset.
            _cylinderRenderers.ForEach(r => r.material.SetFloat(ActiveCylinderKey, amount));
        }
    }
}
