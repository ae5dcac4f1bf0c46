/*
 * Holds a list of NetworkIdentity objects set in the inspector and defines no behavior.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Services
{
    public class ServiceAlwaysLoader : NetworkBehaviour
    {
        [SerializeField] private List<NetworkIdentity> _objectsToAlwaysLoad;
    }
}
