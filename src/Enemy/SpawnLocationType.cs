/*
 * Lists Floor, Wall and Ceiling, the location kinds that EnemySpawnConfig.AllowedLocations can
 * hold.
 */
namespace Game.Infrastructure.Core.Enemy
{
    public enum SpawnLocationType
    {
        Floor,
        Wall,
        Ceiling
    }
}
