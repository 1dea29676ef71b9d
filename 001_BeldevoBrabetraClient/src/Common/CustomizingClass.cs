namespace Beldevo.Brabetra.Client.Common
{
    public enum ArcFileEdition
    {
        Arc_41COM,
        Arc_41EN,
        Arc_45COM,
        Arc_46EN,
        Arc_46COM,
        Arc_46HIFI,
        Arc_46_1EN,
        /// <summary>No edition recorded in the archive.</summary>
        NA,
        Arc_41INT
    }

    public enum EidtionType
    {
        COM,
        OEM
    }
}
