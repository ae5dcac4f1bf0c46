/*
 * Plays the shredder's eating animation on each listed animator together with an optional visual
 * effect, and shows a tarpaulin cover while the shredder is locked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;

namespace Game.Infrastructure.Core.Items.ShipItems.Shredder
{
    public class ShredderVisual : UnlockableEntity
    {
        [SerializeField] private List<Animator> _animator;
        
        [SerializeField] private GameObject _fish;
        [SerializeField] private GameObject _tarpaulin;
        [SerializeField] private VisualEffect _shredVfx;
        
        private void Awake()
        {
            if (_shredVfx != null)
            {
                // The effect is stopped at startup so that it only appears when
                // PlayEatingAnimation runs.
                _shredVfx.Stop();
            }
        }
        
        public void PlayEatingAnimation()
        {
            foreach (var animator in _animator)
            {
                animator.SetTrigger("ToEat");
            }
            
            if (_shredVfx != null)
            {
                _shredVfx.Play();
            }
        }
        
        /// <summary>
        /// As with the printer, unlocking hides the tarpaulin and locking shows it.
        /// </summary>
        protected override void OnUnlocked()
        {
            ChangeVisibility(false);
        }

        protected override void OnLocked()
        {
            ChangeVisibility(true);
        }

        private void ChangeVisibility(bool visible)
        {
            _tarpaulin.SetActive(visible);
        }
    }
}
