using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Game.Infrastructure.Injection.ServiceLocator;

namespace Game.Infrastructure.Core.Space.SpaceStation.Generation
{
    public interface ISpaceStationGenerator : IService
    {
        /// <summary>
        /// The same seed gives the same station; the first room comes first.
        /// </summary>
        UniTask<List<SpaceStationRoom>> GenerateAsync(int roomCount, int seed, CancellationToken token);
    }
}
