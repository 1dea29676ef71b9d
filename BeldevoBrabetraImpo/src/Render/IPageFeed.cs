namespace Beldevo.Brabetra.Impo.Render
{
    /// <summary>
    /// Supplies page numbers for sheet slots in order and tracks how many slots are consumed.
    /// </summary>
    public interface IPageFeed
    {
        /// <summary>
        /// 按照印张面的坑位序列，提供相应的n个页码
        /// </summary>
        int[] MapPage(int count);
        /// <summary>
        /// 通知换面所消耗的坑位数
        /// </summary>
        void Consume(int count);
        /// <summary>
        /// Resets the consumed-slot count so mapping starts over.
        /// </summary>
        void ReSetFConsume();
    }
}
