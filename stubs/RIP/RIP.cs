// Stand-in for Beldevo.RIP, the RIP's interop library: the page bitmap record, the spot rules,
// the screening numbers and the calibration curves the RIP is given. The RIP cannot be had; the
// calibration is worked out here in the plain way (piecewise-linear curves, composed in order).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Beldevo.RIP
{
    /// <summary>The bitmap of a page, as the RIP starts it.</summary>
    [Serializable]
    public struct PageBmpInfo2
    {
        public uint LogicPage;
        public uint BitPC;
        public uint Width;
        public uint Height;
    }

    /// <summary>How a spot colour is put out: useCustom 1 uses cmyk, and replaced names the colour it goes to.</summary>
    [Serializable]
    public struct SpotPolicy
    {
        public int useCustom;
        public float[] cmyk;
        public string replaced;
    }

    /// <summary>The RIP's numbers of the spot functions it replaces (ScreenType.xml's SupportID).</summary>
    public enum SpotFunction
    {
        SPOT_SD45 = 1,
        SPOT_FANCY = 2,
    }

    /// <summary>The kinds of screening (ScreenType.xml's DotType Type).</summary>
    public enum SCategory
    {
        STANDARD = 0,
        Q_DOT = 1,
        Fm = 2,
        Fm2 = 3,
        FZ_Lucky8 = 4,
    }

    /// <summary>
    /// The calibration of one separation: one curve a stage (intended, tune, transfer, dot gain),
    /// each given as output percentages at the input percentages of the bounds. A direct curve
    /// maps input to output; another one was measured, so its inverse is used. Recalc composes
    /// the stages in their order.
    /// </summary>
    [Serializable]
    public class DoCalibration
    {
        readonly SortedDictionary<int, Func<float, float>> stages = new SortedDictionary<int, Func<float, float>>();
        Func<float, float> whole = x => x;
        string ctrlPoints;

        public void setCurve(int stage, int count, float[] bounds, float[] values, bool direct)
        {
            float[] xs = bounds.Take(count).ToArray();
            float[] ys = values.Take(count).ToArray();
            stages[stage] = direct ? Linear(xs, ys) : Linear(ys, xs);
        }

        /// <summary>Through the points (xs[i], ys[i]), the xs rising; straight on beyond the ends.</summary>
        static Func<float, float> Linear(float[] xs, float[] ys)
        {
            var points = xs.Zip(ys, (x, y) => new KeyValuePair<float, float>(x, y))
                .GroupBy(o => o.Key).Select(g => g.First()).OrderBy(o => o.Key).ToArray();
            return v =>
            {
                if (points.Length == 0) return v;
                if (points.Length == 1) return points[0].Value;
                int i = 1;
                while (i < points.Length - 1 && v > points[i].Key) i++;
                var a = points[i - 1];
                var b = points[i];
                return a.Value + (v - a.Key) * (b.Value - a.Value) / (b.Key - a.Key);
            };
        }

        public void SetCtrlPoints(string points)
        {
            ctrlPoints = points;
        }

        public string GetCtrlPoints()
        {
            return ctrlPoints;
        }

        public void Recalc()
        {
            var curves = stages.Values.ToArray();
            whole = x => curves.Aggregate(x, (v, f) => f(v));
        }

        /// <summary>The recalculated curve at the bounds, clipped to 0..100.</summary>
        public void RipTicket(float[] bounds, ref List<float> values)
        {
            foreach (float x in bounds)
                values.Add(Math.Max(0, Math.Min(100, whole(x))));
        }
    }
}
