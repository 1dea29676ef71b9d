/*
 * Names three curve kinds, numbered 0, 1 and 2 in declaration order.
 */
namespace Beldevo.Brabetra.Jdf
{
    public enum CurveType : int
    {
        CalibrationCurve,
        TuneCurve,
        PressCurve,
    }
}
