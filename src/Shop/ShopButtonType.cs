/*
 * The three actions a shop button can stand for: previous, next and buy.
 */
namespace Game.Infrastructure.Core.Shop
{
    public enum ShopButtonType
    {
        Previous,
        Next,
        Buy
    }
}
