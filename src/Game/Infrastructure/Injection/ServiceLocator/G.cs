using System;
using System.Collections.Generic;

namespace Game.Infrastructure.Injection.ServiceLocator
{
    /// <summary>
    /// Global service registry, keyed by the registered type.
    /// </summary>
    public static class G
    {
        private static readonly Dictionary<Type, IService> _services = new();

        /// <summary>
        /// A second registration of the same type replaces the first.
        /// </summary>
        public static void Register<T>(T service) where T : IService
        {
            _services[typeof(T)] = service;
        }

        /// <summary>
        /// Removes the entry only while that very instance is registered, so a replaced service
        /// does not take its successor with it.
        /// </summary>
        public static void Unregister(Type type, IService service)
        {
            if (_services.TryGetValue(type, out var current) && ReferenceEquals(current, service))
                _services.Remove(type);
        }

        /// <summary>
        /// Null (default) when nothing of that type is registered.
        /// </summary>
        public static T Get<T>()
        {
            return _services.TryGetValue(typeof(T), out var service) ? (T)service : default;
        }
    }
}
