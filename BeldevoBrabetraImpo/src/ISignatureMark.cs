/*
 * The numbering data of a signature mark. RenderEngine writes SequenceNo, the first-sheet and
 * last-sheet flags, and SignatureNum while it visits the mark.
 */
namespace Beldevo.Brabetra.Impo
{
    public interface ISignatureMark
    {
        bool Sequential { get; }
        int SequenceID { get; }
        int InitialNo { get; }
        int Step { get; }
        int SequenceNo { get; set; }
        string SurfaceName { get; set; }
        bool IsFirstSheet { get; set; }
        bool IsLastSheet { get; set; }
        string SignatureName { get; }
        int SignatureNum { get; set; }
        string BindSigMarkName { get; }
        bool NoDraw { get; set; }
    }
}
