namespace Beldevo.Brabetra.Impo.Render
{
    /// <summary>
    /// Members take implicit values, so an unset CreepType is InnerCreep (0).
    /// </summary>
    public enum CreepType
    {
        /// <summary>
        /// 管内爬坐标
        /// </summary>
        InnerCreep,

        /// <summary>
        /// 管外爬坐标
        /// </summary>
        OuterCreep
    }
}
