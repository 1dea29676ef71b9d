/*
 * Callbacks run before and after a resource vanishes, each given its database row.
 */
using Beldevo.Brabetra.DB;

namespace Beldevo.Brabetra.Stock
{
    public interface IResourceVanish
    {
        /// <summary>
        /// 蒸发前事件，可以取消蒸发操作
        /// </summary>
        void PreVanish(Resource res);
        void PostVanish(Resource res);
    }
}
