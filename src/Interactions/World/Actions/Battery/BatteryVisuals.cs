/*
 * Battery visuals driven by item state. UpdateData reads BatteryData, remembers the charge and
 * tints one material slot on the renderer with the color of the first threshold the charge is at
 * or below. Network collision events spawn a spark effect only while charge remains above zero.
 * Material copies are taken on first need and destroyed together with the component.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Infrastructure.Core.Interactions.World.Actions.Base;
using Game.Infrastructure.Utils;
using UnityEngine;

namespace Game.Infrastructure.Core.Interactions.World.Actions.Battery
{
    public class BatteryVisuals : ItemVisuals
    {
        [SerializeField]
        private MeshRenderer _meshRenderer;
        
        [SerializeField]
        private int _materialIndex = 1;

        [SerializeField]
        private string _colorPropertyName = "_BaseColor";
        
        /// <summary>
        /// Pairs of charge threshold and color. Inspector order does not matter, because the pairs
        /// are sorted by key on every update.
        /// </summary>
        [SerializeField]
        private List<SerializedPair<int, HDRColor>> _colorByLessCharge;
        
        [SerializeField]
        private float _minCollisionVelocity = 3f;
        
        [SerializeField]
        private GameObject _sparkVfxPrefab;

        [SerializeField] private float _vfxOffset = .01f;
        
        private Material _powerCellMaterial;
        /// <summary>
        /// Per-renderer copies returned by MeshRenderer.materials. This component destroys them in
        /// OnDestroy.
        /// </summary>
        private Material[] _materials;
        private float _currentCharge;

        private void Awake()
        {
            InitializeMaterial();
        }

        private void InitializeMaterial()
        {
            // Does its work only once, while no material is cached. Reading materials gives this
            // renderer its own copies, so tinting one battery does not change others that share
            // the asset.
            if (_powerCellMaterial == null && _meshRenderer != null)
            {
                _materials = _meshRenderer.materials;
                _powerCellMaterial = _materials[_materialIndex];
            }
        }

        public override void UpdateData(byte[] data)
        {
            var batteryData = ItemStateData.Deserialize<BatteryData>(data);
            // The charge is stored before the color checks, so the spark logic still follows the
            // charge when no colors are configured.
            _currentCharge = batteryData.Charge;
            
            if (_colorByLessCharge == null || _colorByLessCharge.Count == 0) return;
            
            InitializeMaterial();
            
            if (_powerCellMaterial == null)
            {
                this.LogError("Material or MeshRenderer is missing on BatteryVisuals!");
                return;
            }
            
            var sortedCharges = _colorByLessCharge.OrderBy(x => x.Key).ToList();
            // A charge above every threshold falls back to the highest threshold's color. For
            // example, with 20 red, 50 yellow and 100 green: charge 35 gives yellow, 10 gives red
            // and 120 gives green.
            var targetColor = sortedCharges.Last().Value; 
            
            foreach (var chargeThreshold in sortedCharges)
            {
                if (batteryData.Charge <= chargeThreshold.Key)
                {
                    targetColor = chargeThreshold.Value;
                    break;
                }
            }
            
            _powerCellMaterial.SetColor(_colorPropertyName, targetColor.Color);
        }
        
        public override void OnNetworkCollisionEnter(Vector3 contactPoint, Vector3 contactNormal, float velocityMagnitude)
        {
            if (_sparkVfxPrefab == null || velocityMagnitude < _minCollisionVelocity) return;
            // A battery at zero or negative charge gives no sparks.
            if (_currentCharge <= 0) return;

            var spawnPosition = contactPoint + (contactNormal * _vfxOffset);
            
            var spawnRotation = Quaternion.LookRotation(contactNormal);

            Instantiate(_sparkVfxPrefab, spawnPosition, spawnRotation);
        }
        
        /// <summary>
        /// Destroys the material copies made by reading materials in InitializeMaterial.
        /// </summary>
        private void OnDestroy()
        {
            if (_materials == null) return;

            foreach (var material in _materials)
                Destroy(material);
        }
    }
}
