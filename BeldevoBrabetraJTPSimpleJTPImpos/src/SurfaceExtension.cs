/*
 * Classifies a surface as Color when any non-mark placed object has a color mode other than Gray,
 * and as Gray otherwise, including when it has no objects.
 */
using Beldevo.Brabetra.Stock;

namespace Beldevo.Brabetra.JTP.SimpleJTP.Impose
{
    public static class SurfaceExtension 
    {
        public static int GetColorMode(this Surface s)
        {
            PlaceObj[] objs = s.CopyInfo().Objs;
            foreach(PlaceObj obj in objs)
            {
                if(obj.isMark)
                {
                    continue;
                }
                if(obj.PDFInfo.ColorMode!=(int)PDFPageColorMode.Gray)
                {
                    return (int)PDFPageColorMode.Color ;
                }
            }
            return (int)PDFPageColorMode.Gray;
        }
    }
}
