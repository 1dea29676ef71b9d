/*
 * Draws a central mark as one vertical line whose length and pen width come from the Bag.
 */
using Beldevo.Brabetra.Impo.Contract;
using System.Drawing;
namespace Beldevo.Brabetra.Impo
{
    public class TCentralMark : TMark
    {
        public TCentralMark(ILocalSite Sheet, PlaceObjType TypeID)
            : base(Sheet, TypeID)
        {
        }
        public override void SetDefaults()
        {
            base.SetDefaults();
            Bag.SetFloat(PropName.eMRK_Thick, 0.5f * (72 / 25.4f));
            Bag.SetFloat(PropName.eMRK_Length, 15f);
        }
        public override RectangleF LocalBox()
        {
            float width, height;
            float[] box = new float[4];
            // The box is as wide as the line thickness and as tall as the length, by default about
            // 1.42 by 15 points.
            width = Bag.GetFloat(PropName.eMRK_Thick);
            height = Bag.GetFloat(PropName.eMRK_Length);
            box[0] = 0;
            box[1] = 0;
            box[2] = width;
            box[3] = height;
            return new RectangleF(box[0], box[1], width, height);
        }
        public override void Offset(out float x, out float y)
        {
            base.Offset(out x, out y);
        }
        public override void OnDraw(IGenerateAgent g)
        {
            // The line runs at x 0 from the top of the converted rectangle to its bottom; nothing
            // is drawn while eVisible is false.
            if (!Bag.GetBool(PropName.eVisible))
                return;
            g.SetPenWidth(Bag.GetFloat(PropName.eMRK_Thick));  // pen width
            float[] box = new float[4];
            ConvertLocal.LocalRect(LocalRect, box);
            float h = box[3] - box[1]; //height
            PointF pt = new PointF(0,box[1]);
            PointF pt1 = new PointF(0, box[1] + h);
            g.SetPenColor(1);
            g.DrawLine(pt, pt1);
        }

    }
}
