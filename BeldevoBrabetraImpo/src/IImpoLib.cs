/*
 * Enumerates marks by index and creates new templates.
 */
namespace Beldevo.Brabetra.Impo
{
    public interface IImpoLib
    {
        int EnumMark(int inx);
        ITemplate CreateTpl();
    }
}
