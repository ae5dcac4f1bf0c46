/*
 * Records each service it passes to G.Register under its type parameter, so Dispose can pass every
 * recorded pair to G.Unregister and then empty itself.
 */
using System;
using System.Collections.Generic;
using Game.Infrastructure.Injection.ServiceLocator;
using UnityEngine;

namespace Game.Infrastructure.Injection
{
    public class Container : IDisposable
    {
        private readonly Dictionary<Type, IService> _services = new();
        
        public void Register<T>(T service) where T : IService
        {
            G.Register(service);
            // G.Register has already run when Add throws on a second registration of the same T.
            _services.Add(typeof(T), service);
        }

        public void Dispose()
        {
            foreach (var kvp in _services)
            {
                G.Unregister(kvp.Key, kvp.Value);
            }

            _services.Clear();
        }
    }
}
