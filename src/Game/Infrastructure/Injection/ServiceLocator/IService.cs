namespace Game.Infrastructure.Injection.ServiceLocator
{
    /// <summary>
    /// Marker for everything registered through a Container and looked up through G.
    /// </summary>
    public interface IService
    {
    }
}
