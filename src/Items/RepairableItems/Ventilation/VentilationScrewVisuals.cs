/*
 * Animates one ventilation screw from its synced progress. Each ProgressRatio value moves and
 * spins the mesh and writes the ratio into a shader property. A repaired signal disables an object
 * one second later. The subscriptions and the delay are tied to destroyCancellationToken, so they
 * end when this component is destroyed.
 */
using Cysharp.Threading.Tasks;
using R3;
using UnityEngine;

namespace Game.Infrastructure.Core.Items.RepairableItems.Ventilation
{
    public class VentilationScrewVisuals : MonoBehaviour
    {
        [SerializeField] private VentilationScrew _screw;
        [SerializeField] private Transform _meshTransform;
        [SerializeField] private Vector3 _startLocalPos;
        [SerializeField] private Vector3 _endLocalPos;
        [SerializeField] private float _spins = 4f;
        [SerializeField] private Renderer _screenRenderer;
        [SerializeField] private string _progressPropertyName;
        [SerializeField] private GameObject _objectToDisable;

        private MaterialPropertyBlock _propBlock;

        private void Start()
        {
            _propBlock = new MaterialPropertyBlock();

            _screw.ProgressRatio.Subscribe(ratio =>
            {
                _meshTransform.localPosition = Vector3.Lerp(_startLocalPos, _endLocalPos, ratio);
                
                // Full rotations scale with _spins: a ratio of 0.5 with 4 spins gives 720 degrees
                // around Y.
                float angle = ratio * 360f * _spins;
                _meshTransform.localRotation = Quaternion.Euler(0, angle, 0);
                
                // Reads the current block first, so other properties already set on it are kept.
                _screenRenderer.GetPropertyBlock(_propBlock);
                _propBlock.SetFloat(_progressPropertyName, ratio);
                _screenRenderer.SetPropertyBlock(_propBlock);
            }).RegisterTo(destroyCancellationToken);
            
            _screw.IsRepairedReactive.Where(isRepaired => isRepaired).Subscribe(_ =>
            {
                DisableObjectAfterDelay().Forget();
            }).RegisterTo(destroyCancellationToken);
        }
        
        private async UniTaskVoid DisableObjectAfterDelay()
        {
            // Pauses 1000 ms; destroying the component cancels the wait before anything is
            // disabled.
            await UniTask.Delay(1000, cancellationToken: destroyCancellationToken);
            
            if (_objectToDisable != null)
            {
                _objectToDisable.SetActive(false);
            }
        }
    }
}
