namespace Beldevo.Brabetra.Stock
{
    /// <summary>
    /// 类型级原子操作封装;请谨记，操作级的原子操作必须在一个事务中实现
    /// </summary>
    public static class AtomicRes
    {
        
        /// <summary>
        /// 删除资源实体
        /// </summary>
        public delegate void Delete(int resID);
    }
}
