using System;
using System.Linq;
using Beldevo.Collections;
using Beldevo.Brabetra.DB;

namespace Beldevo.Brabetra.Stock.Resolver
{
    /// <summary>
    /// Default implementations used by ResResolver.
    /// </summary>
    public static class ResResolverExtension
    {
        /// <summary>
        /// 打断DependOn资源间依赖
        /// </summary>
        /// <param name="res">资源</param>
        /// <param name="resDependOn">资源依赖</param>
        public static void DefaultBreakDepend(this Resource res, Resource resDependOn)
        {
            res.RemoveDependOn(resDependOn);
        }

        /// <summary>
        /// 默认的级联删除方式;从<paramref name="res"/>资源开始,对所有构件
        /// 递归调用Delete方法.
        /// </summary>
        /// <param name="res">资源</param>
        public static void DefaultChainDelete(this Resource res, IDeleteContext<Resource> ctx)
        {
            // Dependencies this resource has on others are cleared before its dependents are
            // deleted.
            res.ClearDependOn(); // clear all dependencies

            // The dependents are copied into an array first because ctx.Delete can change the
            // underlying collection while it is being enumerated.
            Resource[] deps = res.ResDependBy().ToArray(); // enumerate all dependents
            foreach (Resource newRes in deps) ctx.Delete(newRes); // may throw
        }

    }

    /// <summary>
    /// 资源解析服务抽象基类
    /// </summary>
    /// <remarks>
    /// 子类实现具体的解析算法
    /// </remarks>
    public abstract class ResResolver
    {
        /// <summary>
        /// Each resolver gets its own service registry keyed by type.
        /// </summary>
        public ResResolver()
        {
            Services = new KeyedPackager<Type, object>();
        }

        public IKeyedPackager<Type, object> Services
        {
            get;
            protected set;
        }

        /// <summary>
        /// 开解资源的依赖
        /// </summary>
        /// <param name="res"></param>
        /// <param name="resDependOn"></param>
        /// <returns>如果具全开解力,返回真,否则返回假。</returns>
        public bool BreakDepend(Resource res, Resource resDependOn)
        {
            // Always returns true because the default break always succeeds.
            res.DefaultBreakDepend(resDependOn);
            return true;
        }

        public void ChainDelete(Resource res, Beldevo.Brabetra.IDeleteContext<Resource> ctx)
        {
            res.DefaultChainDelete(ctx);
        }
    }
}
