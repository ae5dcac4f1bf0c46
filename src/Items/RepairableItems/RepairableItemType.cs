/*
 * The kinds of repairable object: a hole or a ventilation.
 */
namespace Game.Infrastructure.Core.Items.RepairableItems
{
    public enum RepairableItemType
    {
        Hole,
        Ventilation
    }
}
