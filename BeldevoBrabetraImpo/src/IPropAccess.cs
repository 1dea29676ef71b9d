/*
 * Gives read and write access to an object's property bag.
 */
namespace Beldevo.Brabetra.Impo
{
    public interface IPropAccess
    {
        IPropBag Bag { get; set; }
    }
}
