/*
 * Shows an item being printed by spawning a non-interactive copy of its visuals at a spawn point
 * and driving a shader progress value over a duration. It also shows a tarpaulin while the printer
 * is locked and hides it once unlocked. AnimatePrintingAsync disables the copy's scripts and
 * physics and swaps every material for the printing material. It measures the copy's vertical
 * extent from renderer bounds and feeds that extent, with the progress, through one shared
 * property block each frame. The copy is destroyed in a finally block, whether the animation ends,
 * is cancelled or throws.
 */
using Cysharp.Threading.Tasks;
using System.Threading;
using UnityEngine;

namespace Game.Infrastructure.Core.Items.ShipItems.Printer
{
    public class PrinterVisual : UnlockableEntity
    {
        [SerializeField] private GameObject _tarpaulin;
        
        [SerializeField] private Transform _proxySpawnPoint;
        [SerializeField] private Material _printingMaterial;
        [SerializeField] private string _shaderPropertyName = "_Progress";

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

        public async UniTaskVoid AnimatePrintingAsync(GameObject visualPrefab, float duration, CancellationToken token)
        {
            if (visualPrefab == null || _printingMaterial == null)
                return;

            GameObject proxy = null;

            try
            {
                proxy = Instantiate(visualPrefab, _proxySpawnPoint.position, _proxySpawnPoint.rotation);
                proxy.transform.SetParent(_proxySpawnPoint);

                // Disabling every script keeps the copied prefab's behaviour from running, so the
                // copy stays purely visual.
                foreach (MonoBehaviour script in proxy.GetComponentsInChildren<MonoBehaviour>())
                {
                    script.enabled = false;
                }

                foreach (Rigidbody rb in proxy.GetComponentsInChildren<Rigidbody>())
                {
                    Destroy(rb);
                }

                // A kinematic rigidbody is not moved by physics, so the copy stays fixed under the
                // spawn point instead of falling.
                Rigidbody proxyRb = proxy.AddComponent<Rigidbody>();
                proxyRb.isKinematic = true;

                Renderer[] renderers = proxy.GetComponentsInChildren<Renderer>();
                
                float minY = float.MaxValue;
                float maxY = float.MinValue;

                foreach (Renderer renderer in renderers)
                {
                    Collider col = renderer.GetComponent<Collider>();
                    
                    if (col == null && renderer is MeshRenderer)
                    {
                        var meshCollider = renderer.gameObject.AddComponent<MeshCollider>();
                        meshCollider.convex = true; 
                    }
                    else if (col != null)
                    {
                        col.enabled = true;

                        if (col is MeshCollider meshCollider && !meshCollider.convex)
                        {
                            meshCollider.convex = true; 
                        }
                    }
                    
                    // The lowest and highest world Y across all renderers become _MinY and _MaxY,
                    // the range the shader sweeps; for example, bounds of 1.0–1.5 and 1.2–2.0 give
                    // 1.0 and 2.0.
                    if (renderer.bounds.min.y < minY) minY = renderer.bounds.min.y; 
                    if (renderer.bounds.max.y > maxY) maxY = renderer.bounds.max.y;

                    Material[] materials = new Material[renderer.sharedMaterials.Length];
                
                    for (int matIndex = 0; matIndex < materials.Length; matIndex++)
                    {
                        materials[matIndex] = _printingMaterial;
                    }
                
                    renderer.sharedMaterials = materials;
                }

                float elapsedTime = 0f;
                int propertyId = Shader.PropertyToID(_shaderPropertyName);

                MaterialPropertyBlock mpb = new MaterialPropertyBlock();
                     
                mpb.SetFloat("_MinY", minY);
                mpb.SetFloat("_MaxY", maxY);
            
                // Progress is elapsed time over duration, clamped to 0–1: with a duration of 5 and
                // 2.5 s elapsed the shader gets 0.5. A duration of zero or less skips the loop,
                // and the copy is destroyed at once. Cancellation is checked once per frame before
                // progress advances.
                while (elapsedTime < duration)
                {
                    if (token.IsCancellationRequested)
                        break;

                    elapsedTime += Time.deltaTime;
                    float progress = Mathf.Clamp01(elapsedTime / duration);
                    
                    mpb.SetFloat(propertyId, progress);

                    foreach (Renderer renderer in renderers)
                    {
                        renderer.SetPropertyBlock(mpb);
                    }

                    await UniTask.Yield();
                }
            }
            finally
            {
                if (proxy != null)
                {
                    Destroy(proxy);
                }
            }
        }
    }
}
