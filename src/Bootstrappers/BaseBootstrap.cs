/*
 * Unity's Start runs InitializeBoot, which calls the subclass's Boot and then logs that the
 * bootstrapper initialized.
 */
using Game.Infrastructure.Utils;
using UnityEngine;

namespace Game.Infrastructure.Core.Bootstrappers
{
    public abstract class BaseBootstrap : MonoBehaviour
    {
        protected abstract void Boot();

        private void Start()
        {
            InitializeBoot();
        }

        private void InitializeBoot()
        {
            Boot();
            this.Log("Bootstrapper initialized.");
        }
    }
}
