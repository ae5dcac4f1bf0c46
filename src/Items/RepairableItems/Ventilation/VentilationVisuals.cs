/*
 * Drives the ventilation's main screen and animator. Every frame, the screen's shader property
 * gets the average ProgressRatio of all spawned screws. The Repaired trigger fires when the
 * ventilation becomes repaired.
 */
using UnityEngine;
using R3;

namespace Game.Infrastructure.Core.Items.RepairableItems.Ventilation
{
    public class VentilationVisuals : MonoBehaviour
    {
        [SerializeField] private Ventilation _ventilation;
        [SerializeField] private Renderer _mainScreenRenderer;
        [SerializeField] private Animator _animator;
        [SerializeField] private string _progressPropertyName;

        private MaterialPropertyBlock _propBlock;

        private void Start()
        {
            _propBlock = new MaterialPropertyBlock();
            
            _ventilation.IsRepairedReactive.Where(isRepaired => isRepaired).Subscribe(_ => { OnRepaired(); })
                .RegisterTo(destroyCancellationToken);
        }

        private void Update()
        {
            // Skips the frame when there are no screws yet, which also avoids dividing by zero.
            if (_ventilation.SpawnedScrews.Count == 0 || _mainScreenRenderer == null) return;

            float totalProgress = 0f;

            foreach (var screw in _ventilation.SpawnedScrews)
            {
                if (screw != null)
                {
                    totalProgress += screw.ProgressRatio.CurrentValue;
                }
            }

            // Null entries add nothing but still count: ratios of 1 and 0.5 plus one null screw
            // average to 0.5.
            float averageProgress = totalProgress / _ventilation.SpawnedScrews.Count;
            
            _mainScreenRenderer.GetPropertyBlock(_propBlock);
            _propBlock.SetFloat(_progressPropertyName, averageProgress);
            _mainScreenRenderer.SetPropertyBlock(_propBlock);
        }

        private void OnRepaired()
        {
            _animator.SetTrigger("Repaired");
        }
    }
}
