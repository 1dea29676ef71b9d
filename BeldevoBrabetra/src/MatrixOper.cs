using System;

namespace Beldevo.Brabetra
{
    /// <summary>
    /// PDF matrices {a, b, c, d, e, f} (x' = a*x + c*y + e, y' = b*x + d*y + f) and boxes
    /// {x0, y0, x1, y1}.
    /// </summary>
    public static class MatrixOper
    {
        public static float[] Copy(float[] values)
        {
            return (float[])values.Clone();
        }

        public static void TransDot(float[] ctm, ref float x, ref float y)
        {
            float nx = ctm[0] * x + ctm[2] * y + ctm[4];
            float ny = ctm[1] * x + ctm[3] * y + ctm[5];
            x = nx;
            y = ny;
        }

        /// <summary>The matrix that applies first, then second.</summary>
        static float[] Multiply(float[] first, float[] second)
        {
            return new[]
            {
                first[0] * second[0] + first[1] * second[2],
                first[0] * second[1] + first[1] * second[3],
                first[2] * second[0] + first[3] * second[2],
                first[2] * second[1] + first[3] * second[3],
                first[4] * second[0] + first[5] * second[2] + second[4],
                first[4] * second[1] + first[5] * second[3] + second[5],
            };
        }

        /// <summary>ctm with pre put before it: pre applies first.</summary>
        public static float[] Prepend(float[] ctm, float[] pre)
        {
            return Multiply(pre, ctm);
        }

        /// <summary>The common part of two boxes; a box of no area when they do not meet.</summary>
        public static float[] Intersect(float[] a, float[] b)
        {
            float x0 = Math.Max(a[0], b[0]);
            float y0 = Math.Max(a[1], b[1]);
            return new[] { x0, y0, Math.Max(x0, Math.Min(a[2], b[2])), Math.Max(y0, Math.Min(a[3], b[3])) };
        }

        /// <summary>The box around the corners of box moved by ctm.</summary>
        public static float[] RotateBBox(float[] ctm, float[] box)
        {
            float[] xs = { box[0], box[2], box[0], box[2] };
            float[] ys = { box[1], box[1], box[3], box[3] };
            for (int i = 0; i < 4; i++)
                TransDot(ctm, ref xs[i], ref ys[i]);
            return new[] { Min(xs), Min(ys), Max(xs), Max(ys) };
        }

        /// <summary>
        /// The matrix that turns the box clockwise by the angle (degrees) and keeps its lower-left
        /// corner in place; box becomes the turned box.
        /// </summary>
        public static float[] RotationCTM(float[] box, int angle)
        {
            double rad = angle * Math.PI / 180;
            float cos = (float)Math.Round(Math.Cos(rad), 6);
            float sin = (float)Math.Round(Math.Sin(rad), 6);
            var ctm = new[] { cos, -sin, sin, cos, 0f, 0f };
            var turned = RotateBBox(ctm, box);
            ctm[4] = box[0] - turned[0];
            ctm[5] = box[1] - turned[1];
            var moved = RotateBBox(ctm, box);
            Array.Copy(moved, box, 4);
            return ctm;
        }

        static float Min(float[] v)
        {
            return Math.Min(Math.Min(v[0], v[1]), Math.Min(v[2], v[3]));
        }

        static float Max(float[] v)
        {
            return Math.Max(Math.Max(v[0], v[1]), Math.Max(v[2], v[3]));
        }
    }
}
