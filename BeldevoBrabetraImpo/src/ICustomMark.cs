/*
 * A named custom mark with a writable box and a plate size.
 */
using System.Drawing;

namespace Beldevo.Brabetra.Impo
{
    public interface ICustomMark
    {
        string Name { get; set; }
        RectangleF MarkBox { get; set; }
        SizeF PlateSize { get; }
    }
}
