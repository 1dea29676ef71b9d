/*
 * String properties, looked up by a string name or a PropName key.
 */
namespace Beldevo.Brabetra.Impo
{
    public interface IPropBag
    {
        string this[string name] { get; set; }
        string this[PropName name] { get; set; }
        bool IsContain(PropName name);
    }
}
