/*
 * Base for scene-placed installers: subclasses fill their own Container in InstallBindings, and
 * Dispose releases everything registered there.
 */
using System;
using UnityEngine;

namespace Game.Infrastructure.Injection
{
    public abstract class MonoInstaller : MonoBehaviour, IDisposable
    {
        protected readonly Container Container = new();
        
        public abstract void InstallBindings();

        public void Dispose()
        {
            Container.Dispose();
        }
    }
}
