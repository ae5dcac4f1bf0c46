/*
 * Battery state payload holding one charge value that starts at 100 and is stored as JSON through
 * ItemStateData.
 */
using Game.Infrastructure.Core.Interactions.World.Actions.Base;

namespace Game.Infrastructure.Core.Interactions.World.Actions.Battery
{
    [System.Serializable]
    public class BatteryData : ItemStateData
    {
        public float Charge = 100f;
    }
}
