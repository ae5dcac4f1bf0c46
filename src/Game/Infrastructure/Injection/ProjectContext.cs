/*
 * Keeps one installer host alive across scene loads. The first instance to wake claims the static
 * slot and is kept when scenes load, and later copies destroy themselves. Install runs the
 * installers' bindings only when called, and OnDestroy disposes them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Infrastructure.Injection
{
    /// <summary>
    /// The -1001 order makes this Awake run before SceneContext's at -1000, so Instance is already
    /// set when SceneContext checks it.
    /// </summary>
    [DefaultExecutionOrder(-1001)]
    public class ProjectContext : MonoBehaviour
    {
        public static ProjectContext Instance => _instance;
        
        [SerializeField] private List<MonoInstaller> _installers;

        private static ProjectContext _instance;

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
                DontDestroyOnLoad(gameObject); 
                return;
            }
            
            Destroy(gameObject);
        }

        public void Install()
        {
            foreach (var installer in _installers)
            {
                installer.InstallBindings();
            }
        }
        
        /// <summary>
        /// The rejected duplicate also reaches here, but only the instance clears _instance.
        /// </summary>
        private void OnDestroy()
        {
            foreach (var installer in _installers)
            {
                installer.Dispose();
            }
            
            if (_instance == this)
                _instance = null;
        }
    }
}
