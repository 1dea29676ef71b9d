/*
 * Declares a single read-only boolean property, UseEMP, for implementers to report.
 */
namespace Beldevo.Brabetra
{
    /// <summary>
    /// 改变EMP接口，为降低EMP，读取SA版本信息标示
    /// </summary>
    public interface IEMPFormat
    {
        bool UseEMP { get; }
    }
}
