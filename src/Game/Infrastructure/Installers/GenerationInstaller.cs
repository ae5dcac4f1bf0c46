/*
 * Registers the space station generator, but only on a running Mirror server.
 */
using Game.Infrastructure.Core.Space.SpaceStation.Generation;
using Game.Infrastructure.Injection;
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Installers
{
    public class GenerationInstaller : MonoInstaller
    {
        [SerializeField] private SpaceStationGenerator _generator;
        
        public override void InstallBindings()
        {
            // On a client without an active server this installer registers nothing.
            if (!NetworkServer.active)
                return;

            Container.Register<ISpaceStationGenerator>(_generator);
        }
    }
}
