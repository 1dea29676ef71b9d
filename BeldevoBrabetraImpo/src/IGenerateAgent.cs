/*
 * Draws onto an output target: text, rectangles, trapezoids, circles, lines and images, with each
 * drawing call returning a bool. Pen and brush colours can be a single value, CMYK values, or a
 * named spot colour added through AddSpotColor. Spot names can be listed, counted, checked for
 * emptiness and looked up by number. Transforms, graphics state and object grouping are set
 * through SetTransForm, SetGState, and the SaveTransForm/RestoreTransForm and BeginObj/EndObj
 * pairs. The agent also reports whether lock lines or a preview are drawn, its separation mode,
 * and isHiFi.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Beldevo.Brabetra.Impo
{
    public interface IGenerateAgent
    {
        bool DrawTxt(RectangleF ClipRc, float fUnit, string str, bool bXCenter, bool bYCenter);
        bool DrawVertTxt(RectangleF ClipRc, float fUnit, string str, bool bCenter);
        bool DrawRc(PointF pLB, float fWidth, float fHeight);
        bool FillRc(PointF pLB, float fWidth, float fHeight);
        bool FillTrapezoidal(PointF pLB, float fBottomWidth, float fHeight, float fTopWidth);
        bool DrawCircle(RectangleF bRc);
        bool FillCircle(PointF CenterPt, float fRad);
        bool DrawLine(PointF p1, PointF p2);
        bool DrawImage(string strImgPath, RectangleF bRc);
        void SetPenWidth(float fWidth);
        void SetPenColor(float all);
        void SetPenCMYK(float C, float M, float Y, float K);
        void SetGState(bool tag);
        void SetPenStyle(int dashType);
        void SetBrushColor(float all);
        void SetBrushCMYK(float C, float M, float Y, float K);
        void SetTransForm(Matrix mx);
        void SaveTransForm();
        void RestoreTransForm();
        void BeginObj();
        void EndObj();
        void AddSpotColor(string name, float C, float M, float Y, float K);
        void SetPenSpot(string name, float transfer);
        void SetBrushSpot(string name, float transfer);
        IEnumerable<string> SpotNames();
        void SetFont(string font);
        void SetFont(string font, FontStyle fontStyle);
        bool IsSpotEmpty();
        bool FindSpotName(int spotNum, out string name);
        bool DrawBackTxt(RectangleF ClipRc, float fUnit, string str);
        bool IsDrawLockLine();
        int GetSpotNum();
        bool FindSpotName(int spotNum, string name, string srcName);
        bool IsDrawPreview();
        void SetSeparationMode(bool sepMode, uint len);
        void SetSeparationMode(string sepModeStr, uint len);
        bool GetSeparationMode();
        bool isHiFi();
    }
}
