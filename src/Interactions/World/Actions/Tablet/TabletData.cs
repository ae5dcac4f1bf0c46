/*
 * Serialized tablet state: a page counter that may go negative or past the page count.
 */
using Game.Infrastructure.Core.Interactions.World.Actions;
using Game.Infrastructure.Core.Interactions.World.Actions.Base;

namespace Game.Infrastructure.Core.Interactions.World.Actions.Tablet
{
    public class TabletData : ItemStateData
    {
        public int PageCounter;
    }
}
