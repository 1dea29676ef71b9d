namespace Beldevo.Brabetra.Stock
{
    /// <summary>
    /// The keys of PagePDFInfo.ExtInfos, by their names.
    /// </summary>
    public enum ExtInfoKey
    {
        /// <summary>"0" when the page is not to be moved by creep.</summary>
        PS_PAGEMOVED,
        /// <summary>The part (component) of the book the page belongs to; none is the empty name.</summary>
        PARTNAME,
    }
}
