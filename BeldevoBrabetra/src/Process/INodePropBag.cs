/*
 * Holds runtime properties keyed by string, which are used to resolve placeholders in templates;
 * both keys and values are plain strings.
 */
using System.Collections.Generic;
using Beldevo.Brabetra.DB;
using System.Data.Linq;
namespace Beldevo.Brabetra.Process
{
    /// <summary>
    /// 运行期的属性包
    /// </summary>
    /// <remarks>用于标识符解析，动态属性包</remarks>
    /// <example>
    /// template
    /// {o1}/{o1.Content.PathInfo.File}/{o1.Content/PathInfo.File}/{o1.Name}
    /// </example>
    public interface INodePropBag
    {
        Dictionary<string, string> PropBag { get; }
    }
}
