/*
 * Per-scene installer host. On Awake it first makes sure a ProjectContext exists, instantiating
 * one from Resources and calling its Install if none does, and then runs its own installers.
 * OnDestroy disposes them.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Injection
{
    [DefaultExecutionOrder(-1000)]
    public class SceneContext : MonoBehaviour
    {
        [SerializeField] private List<MonoInstaller> _installers;
        
        private void Awake()
        {
            if (ProjectContext.Instance == null)
            {
                // string.Empty searches the root of every Resources folder, and only the first
                // match found is used.
                var prefabContexts = Resources.LoadAll<ProjectContext>(string.Empty);
            
                if (prefabContexts.Length > 0 && prefabContexts[0] != null)
                {
                    // The new instance's Awake claims ProjectContext.Instance, so later scenes
                    // skip this branch.
                    var context = Instantiate(prefabContexts[0]);
                    context.Install();
                    context.name = prefabContexts[0].name;
                }
            }

            foreach (var installer in _installers)
            {
                installer.InstallBindings();
            }
        }

        private void OnDestroy()
        {
            foreach (var installer in _installers)
            {
                installer.Dispose();
            }
        }
    }
}
