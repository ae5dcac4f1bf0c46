/*
 * An empty interface: implementing it adds no members to a type.
 */
namespace Game.Infrastructure.Core.Space
{
    public interface IGravityAffectable
    {
    }
}
