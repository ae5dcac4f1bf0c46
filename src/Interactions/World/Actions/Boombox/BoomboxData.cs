/*
 * Boombox state kept in an inventory slot: whether it plays and which track.
 */
using System;
using Game.Infrastructure.Core.Interactions.World.Actions.Base;

namespace Game.Infrastructure.Core.Interactions.World.Actions.Boombox
{
    [Serializable]
    public class BoomboxData : ItemStateData
    {
        public bool IsPlaying;
        public int TrackIndex;
    }
}
