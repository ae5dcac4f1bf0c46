/*
 * Declares an empty MonoBehaviour that has no fields or methods of its own.
 */
using UnityEngine;

namespace Game.Infrastructure.Core.Services
{
    public class GlobalObject : MonoBehaviour
    {
    }
}
