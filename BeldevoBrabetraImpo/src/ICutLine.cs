/*
 * A cut line's position, orientation, clip range and removal, marked Obsolete.
 */
using System;

namespace Beldevo.Brabetra.Impo
{
    [Obsolete]
    public interface ICutLine
    {
        void Position(out float f1, out float f2);
        bool isHorz { get; }
        void Remove();
        void GetClip(out float r1, out float r2);
    }
}
