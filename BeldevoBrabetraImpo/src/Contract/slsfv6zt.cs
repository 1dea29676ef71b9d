/*
 * Supply placement rules that edit a GDI+ Matrix so front-side content keeps its layout and
 * back-side content is mirrored inside a box. Each subclass overrides only the mirroring it needs,
 * and the base rule leaves the matrix unchanged.
 */
using System.Drawing;
using System.Drawing.Drawing2D;


namespace Beldevo.Brabetra.Impo.Contract
{
    /// <summary>
    /// Identity rule: every mapping leaves the matrix as it is, so front-side objects keep their
    /// layout.
    /// </summary>
    public class CFrontRule : ILocalSpaceRule
    {
        /// <summary>
        /// 中心对称
        /// </summary>
        public virtual void MapSymmetry(Matrix mt, float x, float y)
        {

        }
        /// <summary>
        /// 非中心对称
        ///</summary>
        public virtual void MapAsymmetry(Matrix mt)
        {

        }
        public virtual void MapAsymmetry(Matrix mt, RectangleF BBox)
        {

        }
        public virtual void MapSheet(Matrix mt, RectangleF BBox)
        {

        }
    }
    //电子翻转规则的实现
    public class CBackRule : CFrontRule
    {
        public override  void MapAsymmetry(Matrix mt) { mt.Scale(-1.0f, 1.0f); }
        /// <param name="r"> 不是非定的物理位置，是指版面中的物理位置</param>
        public override void MapAsymmetry(Matrix mt, RectangleF r)
        {

            // Translate and Scale prepend, so points are first negated in x and then shifted,
            // giving x → 2·X+W−x. With X=10 and W=100, x=10 maps to 110 and x=110 maps to 10, so
            // the box maps onto itself.
            mt.Translate(2.0f * r.X + r.Width, 0.0f);
            MapAsymmetry(mt);
        }
        public override void MapSheet(Matrix mt, RectangleF BBox) { MapAsymmetry(mt, BBox); }


    }
    //L-R-U-D规则的实现
    public class CVerticalRule : CBackRule
    {
        public override void MapSheet(Matrix mt, RectangleF r)
        {
            // Mirrors vertically in the same way, giving y → 2·Y+H−y, while the inherited
            // MapAsymmetry still mirrors horizontally.
            mt.Translate(0, 2.0f * r.Y + r.Height);
            mt.Scale(1.0f, -1.0f);

        }
    }
    //workturn规则的实现
    public class CWorkTurnRule : CBackRule
    {
        public override void MapAsymmetry(Matrix mt)
        {
            mt.Scale(-1.0f, 1.0f);
        }
        public override void MapAsymmetry(Matrix mt, RectangleF r)
        {
            mt.Translate(2.0f * r.X + r.Width, 0.0f);
            MapAsymmetry(mt);
        }
        public override void MapSheet(Matrix mt, RectangleF r)
        {
            // Inlines the same horizontal mirror as MapAsymmetry(mt, r), so the whole sheet flips
            // left to right.
            mt.Translate(2.0f * r.X + r.Width, 0.0f);
            mt.Scale(-1.0f, 1.0f);
        }

    }
    //worktumble规则的实现
    public class CWorkTumbleRule : CBackRule
    {
        public override void MapSheet(Matrix mt, RectangleF r)
        {
            // Flips top to bottom with y → 2·Y+H−y, while MapAsymmetry stays the inherited
            // left-right mirror.
            mt.Translate(0, 2.0F * r.Y + r.Height);
            mt.Scale(1.0F, -1.0F);
        }
    };
}
