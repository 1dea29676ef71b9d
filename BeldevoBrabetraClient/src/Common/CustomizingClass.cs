namespace Beldevo.Brabetra.Client.Common
{
    /// <summary>
    /// The values follow declaration order. Ele41Ent takes the same value as Arc_41COM, so the two
    /// are equal and indistinguishable.
    /// </summary>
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
        Arc_41INT,
        /// <summary>The current edition (5 and later): its JTP types stay as they are.</summary>
        Ele5Com,
        /// <summary>archive2's name of the 4.1 edition that JtpEditionMap remaps (arcType "41COM").</summary>
        Ele41Ent = Arc_41COM,
    }

    public enum EidtionType
    {
        COM,
        OEM
    }
}
