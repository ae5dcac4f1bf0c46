/*
 * Base class for the use behaviours listed in ItemData's UseActions and AltUseActions. Every hook
 * is virtual and has a default: CanUse allows everything and the other hooks do nothing. A
 * subclass overrides only the phases it needs. The target passed to the phase hooks may be null.
 */
using System;
using Game.Infrastructure.Core.Player;
using Mirror;
using JetBrains.Annotations;

namespace Game.Infrastructure.Core.Interactions.World.Actions
{
    [Serializable]
    public abstract class ItemUseAction
    {
        public virtual bool CanUse(SteamPlayer steamPlayer, NetworkBehaviour target)
        {
            return true;
        }

        public virtual void StartUse(SteamPlayer steamPlayer, [CanBeNull] NetworkBehaviour target)
        {
        }

        public virtual void StopUse(SteamPlayer steamPlayer, [CanBeNull] NetworkBehaviour target)
        {
        }

        public virtual void UpdateUse(SteamPlayer steamPlayer, [CanBeNull] NetworkBehaviour target)
        {
        }

        public virtual void CompleteUse(SteamPlayer steamPlayer, [CanBeNull] NetworkBehaviour target)
        {
        }
    }
}
