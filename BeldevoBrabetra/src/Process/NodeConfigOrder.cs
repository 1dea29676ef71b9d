namespace Beldevo.Brabetra.Process
{
    /// <summary>
    /// Ordering keys for node configuration steps; lower values run first.
    /// </summary>
    public static class NodeConfigOrder
    {
        /// <summary>
        /// 配置服务创建器
        /// </summary>
        public const int Creator = -0x80; 

        /// <summary>
        /// 行为覆盖
        /// </summary>
        public const int BehaviorOverride = 0;

        /// <summary>
        /// 资源格式适配
        /// </summary>
        public const int ResourceAdaptor = 0x40;

        /// <summary>
        /// 资源类型过滤器
        /// </summary>
        public const int ResourceFilter = 0x100;
    }
}
