/*
 * Joins a horizontal and a vertical gutter with an edge and a mark type.
 */
using System;

namespace Beldevo.Brabetra.Impo
{
    [Obsolete]
    public interface IImpoCross
    {
        IGutter GutterH();
        IGutter GutterV();
        EdgeOption OnEdge { get; }
        PlaceObjType MarkType { get; set; }
    }
}
