namespace Game.Infrastructure
{
    /// <summary>
    /// Lets the <c>ServiceLocator.G.Get&lt;T&gt;()</c> calls in Game.Infrastructure.Core.* files resolve:
    /// a using directive does not bring the nested namespace Injection.ServiceLocator into scope,
    /// but this name is found on the way out of their namespace. Reads the one registry.
    /// </summary>
    public static class ServiceLocator
    {
        public static class G
        {
            public static T Get<T>() => Injection.ServiceLocator.G.Get<T>();
        }
    }
}
