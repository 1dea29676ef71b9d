using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml.Linq;
using Beldevo.Brabetra.Impo.Contract;

namespace Beldevo.Brabetra.Impo
{
    /// <summary>
    /// An object placed on a sheet, page or mark: its settings are in Bag, it is drawn in its own
    /// local space, and it is visited as a mark unless it is a page.
    /// </summary>
    public abstract class TPlaceObj : ILocalSite, IPlaceObj, IPropAccess
    {
        protected PropBag bag = new PropBag();

        public IPropBag Bag
        {
            get { return bag; }
            set { bag = (PropBag)value; }
        }

        public abstract PlaceObjType TypeID { get; }

        public virtual bool Load(XNode Node)
        {
            PropXML.LoadMarkXML(Node, bag.FProp);
            PropAlias.Apply(bag.FProp);
            return true;
        }

        public virtual void Visit(IVisitTpl v)
        {
            v.VisitMark(this);
        }

        public virtual void SetDefaults()
        {
        }

        /// <summary>
        /// Draws the object in its local space; Draw has set the agent's transform.
        /// </summary>
        public virtual void OnDraw(IGenerateAgent g)
        {
        }

        public override ISheetInner Sheet()
        {
            return ((ILocalSite)Parent()).Sheet();
        }

        public virtual RectangleF LocalRect
        {
            get { return LocalBox(); }
        }

        public override float Rotation()
        {
            return Bag.GetRotation(PropName.ROTATION);
        }

        public override ReferencePoint ElementAnchorPoint
        {
            get { return Bag.GetAnchorPoint(PropName.ANCHOR_POINT); }
        }

        /// <summary>
        /// POS_X/POS_Y is the offset of this box's anchor point from the parent's
        /// ANCHOR_OBJ_POINT, as for an imposition.
        /// </summary>
        public override void Offset(out float x, out float y)
        {
            x = Bag.GetFloat(PropName.POS_X);
            y = Bag.GetFloat(PropName.POS_Y);
            ConvertLocal.Offset(Bag.GetAnchorPoint(PropName.ANCHOR_OBJ_POINT), ElementAnchorPoint,
                Parent().LocalBox(), LocalBox(), ref x, ref y);
        }

        public override void Offset2(out float x, out float y)
        {
            x = y = 0;
        }

        public virtual Matrix GetCTM()
        {
            Matrix ctm = new Matrix();
            CalcMatrix(ctm, Rule());
            return ctm;
        }

        /// <summary>
        /// LocalRect in sheet space, the box that clips the object.
        /// </summary>
        public RectangleF Rect()
        {
            Matrix ctm = new Matrix();
            CalcMatrix(ctm, Rule());
            float[] b = new float[4];
            ConvertLocal.LocalRect(LocalRect, b);
            TransRect(ctm, b);
            return new RectangleF(b[0], b[1], b[2] - b[0], b[3] - b[1]);
        }

        /// <summary>
        /// Both faces, unless the bag names a VisableSide.
        /// </summary>
        public virtual FaceOption OnFace
        {
            get
            {
                if (Bag.IsContain(PropName.VisableSide))
                    return (FaceOption)Bag.GetVisableSide(PropName.VisableSide);
                return FaceOption.Front | FaceOption.Back;
            }
        }

        public virtual bool Visible
        {
            get
            {
                bool back = State().isBack || Sheet().Object().isVirtualBack;
                return (OnFace & (back ? FaceOption.Back : FaceOption.Front)) != 0;
            }
        }

        public ISheet OwnerSheet
        {
            get { return Sheet().OwnerSheet(); }
        }

        public void Draw(IGenerateAgent g)
        {
            Matrix ctm = new Matrix();
            CalcMatrix(ctm, Rule());
            g.BeginObj();
            g.SaveTransForm();
            g.SetTransForm(ctm);
            OnDraw(g);
            g.RestoreTransForm();
            g.EndObj();
        }
    }

    /// <summary>
    /// A printer's mark. Its type is the template element it was made from; FSheet is the sheet it
    /// is printed on.
    /// </summary>
    public abstract class TMark : TPlaceObj
    {
        protected TSheet FSheet;
        protected PlaceObjType FTypeID;
        protected ILocalSite _parent;

        /// <summary>
        /// Places the mark at the parent's lower left corner; no defaults of the type are set.
        /// </summary>
        public TMark(ILocalSite parent)
        {
            _parent = parent;
            FSheet = parent.Sheet().Object();
            Bag.SetFloat(PropName.POS_X, 0);
            Bag.SetFloat(PropName.POS_Y, 0);
            Bag.SetAnchorPoint(PropName.ANCHOR_POINT, ReferencePoint.BOTTOM_LEFT);
            Bag.SetAnchorPoint(PropName.ANCHOR_OBJ_POINT, ReferencePoint.BOTTOM_LEFT);
            Bag.SetRotation(PropName.ROTATION, Contract.Rotation.R0);
        }

        public TMark(ILocalSite parent, PlaceObjType TypeID)
            : this(parent)
        {
            FTypeID = TypeID;
            SetDefaults();
        }

        public TMark(TImpose Impose, PlaceObjType TypeID)
            : this((ILocalSite)Impose, TypeID)
        {
        }

        public override PlaceObjType TypeID
        {
            get { return FTypeID; }
        }

        public override ILocalSpace Parent()
        {
            return _parent;
        }

        public override ISheetInner Sheet()
        {
            return _parent.Sheet();
        }
    }
}
