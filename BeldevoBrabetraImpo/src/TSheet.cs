using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml.Linq;
using Beldevo.Brabetra.Impo.Contract;

namespace Beldevo.Brabetra.Impo
{
    /// <summary>
    /// One sheet of a template: its paper (and plate) sizes and work style in Bag, and the
    /// impositions, free pages and marks placed on its plate.
    /// </summary>
    public class TSheet : ISheet, ISheetInner
    {
        protected TTemplate FTpl;
        protected TPlate FPlate;
        protected List<TImpose> FImpose = new List<TImpose>();
        protected List<TPage> FPages = new List<TPage>();
        protected List<TPlaceObj> FMarks = new List<TPlaceObj>();
        private PropBag bag = new PropBag();
        private bool _virtualBack;
        private ILocalSpaceRule _frontRule = new CFrontRule();
        private ILocalSpaceRule _backRule;

        public TSheet(TTemplate Tpl, TPlate Plate)
        {
            FTpl = Tpl;
            FPlate = Plate;
            bag.SetWorkStyle(PropName.WorkStyle, WorkStyle.SHEETWISE);
        }

        public PropBag Bag
        {
            get { return bag; }
        }

        /// <summary>
        /// Reads the sheet element of the template's Sheets: its attributes and paper, then the
        /// children of the paper (Impose, Page, GuideLine, CenterMark). The sheet's name is the
        /// name its marks print.
        /// </summary>
        public bool Load(XElement Node)
        {
            PropXML.LoadSheetXML(Node, bag.FProp);
            PropAlias.Apply(bag.FProp);
            if (!bag.IsContain(PropName.eTPL_ItemName))
                bag.SetStr(PropName.eTPL_ItemName, SheetName);
            if (!bag.IsContain(PropName.paSignatureName))
                bag.SetStr(PropName.paSignatureName, SheetName);

            XElement root = Node.Element("RootElement");
            XElement plate = root.Element("Plate");
            XElement paper = plate != null ? plate.Element("ChildElements").Element("Paper") : root.Element("Paper");
            XElement children = paper.Element("ChildElements");
            if (children != null)
            {
                foreach (XElement e in children.Elements())
                    LoadChild(e);
            }
            return true;
        }

        private void LoadChild(XElement e)
        {
            string name = e.Name.ToString();
            if (name == "Impose")
            {
                TImpose imp = new TImpose(FPlate);
                imp.Load(e);
                FImpose.Add(imp);
                return;
            }
            PlaceObjType type;
            if (!Enum.TryParse(name, out type))
                return;
            TPlaceObj obj = null;
            switch (type)
            {
                case PlaceObjType.Page:
                case PlaceObjType.IndependentPage:
                    TFreePage page = new TFreePage(FPlate);
                    page.Load(e);
                    FPages.Add(page);
                    return;
                case PlaceObjType.GuideLine:
                    obj = new TGuideLine(FPlate, type);
                    break;
                case PlaceObjType.CenterMark:
                    obj = new TCenterMark(FPlate, type);
                    break;
                default:
                    return;
            }
            FMarks.Add(obj);
            obj.Load(e);
        }

        #region ISheetInner
        public ISheet OwnerSheet()
        {
            return this;
        }

        public TSheet Object()
        {
            return this;
        }

        public ILocalSite Site()
        {
            return FPlate;
        }

        public IRunState State()
        {
            return FTpl.State;
        }

        /// <summary>
        /// How the back face maps the front's space: mirrored left to right for sheetwise (work
        /// and turn alike), head to foot for a perfector and for work and tumble.
        /// </summary>
        public ILocalSpaceRule BackRule()
        {
            if (_backRule == null)
            {
                switch (GetWorkStyle())
                {
                    case WorkStyle.WORK_AND_TURN:
                        _backRule = new CWorkTurnRule();
                        break;
                    case WorkStyle.WORK_AND_TUMBLE:
                        _backRule = new CWorkTumbleRule();
                        break;
                    case WorkStyle.PERFECTOR:
                        _backRule = new CVerticalRule();
                        break;
                    default:
                        _backRule = new CBackRule();
                        break;
                }
            }
            return _backRule;
        }

        /// <summary>
        /// The rule of the face being drawn: the back rule on the back face, or on a side set as
        /// back by SetSide.
        /// </summary>
        public ILocalSpaceRule SpaceRule()
        {
            if (isBack() || isVirtualBack)
                return BackRule();
            return _frontRule;
        }
        #endregion

        public TTemplate Tpl()
        {
            return FTpl;
        }

        public bool isBack()
        {
            return State().isBack;
        }

        public bool isVirtualBack
        {
            get { return _virtualBack; }
        }

        /// <summary>
        /// Text of marks is drawn as back text on the back face.
        /// </summary>
        public bool isDrawBackTxt()
        {
            return isBack() || isVirtualBack;
        }

        public WorkStyle GetWorkStyle()
        {
            return bag.GetWorkStyle(PropName.WorkStyle);
        }

        /// <summary>
        /// The plate's size; a sheet without a plate has its paper's size.
        /// </summary>
        public SizeF PlateSize()
        {
            return new SizeF(bag.GetFloat(PropName.Width), bag.GetFloat(PropName.Height));
        }

        /// <summary>
        /// The paper's offset on the plate.
        /// </summary>
        public PointF XYOffset()
        {
            return new PointF(bag.GetFloat(PropName.XOffset), bag.GetFloat(PropName.YOffset));
        }

        public void SheetSize(out float Width, out float Height)
        {
            Width = bag.GetFloat(PropName.PaperWidth);
            Height = bag.GetFloat(PropName.PaperHeight);
        }

        /// <summary>
        /// Sets the signature number of every signature mark on the sheet.
        /// </summary>
        public void SetSigMarkNum(int v)
        {
            VisitChild(new SigMarkNum { Num = v });
        }

        class SigMarkNum : IVisitTpl
        {
            public int Num;
            public void VisitGutterH(IGutter g) { }
            public void VisitGutterV(IGutter g) { }
            public void VisitSheet(ISheet sheet) { }
            public void VisitImpose(IImpose impose) { impose.Visit(this); }
            public void VisitPage(IPlaceObj page) { }
            public void VisitMark(IPlaceObj mark)
            {
                ISignatureMark sig = mark as ISignatureMark;
                if (sig != null)
                    sig.SignatureNum = Num;
            }
            [Obsolete]
            public void VisitCutLine(ICutLine cutLine) { }
        }

        #region ISheet
        [Obsolete]
        public ICutLine NewCut(bool Horz)
        {
            throw new NotSupportedException();
        }

        [Obsolete]
        public IImpose NewImpose()
        {
            throw new NotSupportedException();
        }

        [Obsolete]
        public void Remove()
        {
            throw new NotSupportedException();
        }

        [Obsolete]
        public IPlaceObj NewPage()
        {
            throw new NotSupportedException();
        }

        [Obsolete]
        public IPlaceObj NewCustomMark()
        {
            throw new NotSupportedException();
        }

        [Obsolete]
        public IPlaceObj NewMark(PlaceObjType type)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sets the sheet number of the template's default run state.
        /// </summary>
        public void SetSheetID(int SheetID)
        {
            FTpl.DefState.SheetInx = SheetID;
        }

        /// <summary>
        /// Draws the face as the back (a virtual back) or as the front, whatever the run state says.
        /// </summary>
        public void SetSide(bool Back)
        {
            _virtualBack = Back;
        }

        public PointF TurnBack(PointF pt)
        {
            PointF[] p = { pt };
            TurnMatrix().TransformPoints(p);
            return p[0];
        }

        public RectangleF TurnBack(RectangleF rect)
        {
            float[] b = rect.Rect2BBox();
            ILocalSpace.TransRect(TurnMatrix(), b);
            return RectangleF.FromLTRB(b[0], b[1], b[2], b[3]);
        }

        private Matrix TurnMatrix()
        {
            Matrix mt = new Matrix();
            BackRule().MapSheet(mt, FPlate.LocalBox());
            return mt;
        }

        public void Visit(IVisitTpl visitor)
        {
            visitor.VisitSheet(this);
        }

        public void VisitChild(IVisitTpl visitor)
        {
            foreach (TImpose imp in FImpose)
                visitor.VisitImpose(imp);
            foreach (TPage page in FPages)
                page.Visit(visitor);
            foreach (TPlaceObj mark in FMarks)
                mark.Visit(visitor);
        }

        public IImpose ImposeAt(int inx)
        {
            return FImpose[inx];
        }

        public int PageCount
        {
            get
            {
                int n = FPages.Count;
                foreach (TImpose imp in FImpose)
                    n += imp.PageCount;
                return n;
            }
        }

        /// <summary>
        /// The pages of the impositions in order, then the free pages.
        /// </summary>
        public IPage GetPage(int inx)
        {
            foreach (TImpose imp in FImpose)
            {
                if (inx < imp.PageCount)
                    return imp.GetPage(inx);
                inx -= imp.PageCount;
            }
            return FPages[inx];
        }

        public string SheetName
        {
            get { return bag.IsContain(PropName.Name) ? bag.GetStr(PropName.Name) : ""; }
        }

        /// <summary>
        /// True when one face holds the whole sheet: single sided, work and turn, work and tumble.
        /// </summary>
        public bool FrontAndBack
        {
            get
            {
                WorkStyle ws = GetWorkStyle();
                return ws == WorkStyle.SINGLE_SIDED || ws == WorkStyle.WORK_AND_TURN || ws == WorkStyle.WORK_AND_TUMBLE;
            }
        }

        /// <summary>
        /// The paper on the plate.
        /// </summary>
        public RectangleF BBox
        {
            get
            {
                float w, h;
                SheetSize(out w, out h);
                return new RectangleF(XYOffset(), new SizeF(w, h));
            }
        }

        public WorkStyle WorkStyle
        {
            get { return GetWorkStyle(); }
        }

        /// <summary>
        /// Draws the edge of the paper, turned with the face.
        /// </summary>
        public void Draw(IGenerateAgent g)
        {
            Matrix mt = new Matrix();
            SpaceRule().MapSheet(mt, FPlate.LocalBox());
            RectangleF b = BBox;
            g.BeginObj();
            g.SaveTransForm();
            g.SetTransForm(mt);
            g.DrawRc(b.Location, b.Width, b.Height);
            g.RestoreTransForm();
            g.EndObj();
        }

        /// <summary>
        /// Lays the impositions out for pages of realPageSize. Returns false when an imposition
        /// then leaves the plate; with isAdjustSheetSize the plate and paper grow to hold it
        /// instead, and only a spill past the lower left corner fails.
        /// </summary>
        public bool AdjustByRealPage(SizeF realPageSize, bool isAdjustSheetSize)
        {
            const float tolerance = 0.01f;
            SizeF plate = PlateSize();
            float w = plate.Width, h = plate.Height;
            bool fit = true;
            foreach (TImpose imp in FImpose)
            {
                imp.IsAdjustByRealPage = true;
                imp.RealPageSize = realPageSize;
                imp.AdjustByRealPage();
                RectangleF b = imp.BBox;
                if (b.Left < -tolerance || b.Top < -tolerance)
                    fit = false;
                if (b.Right > w + tolerance || b.Bottom > h + tolerance)
                {
                    if (!isAdjustSheetSize)
                        fit = false;
                    w = Math.Max(w, b.Right);
                    h = Math.Max(h, b.Bottom);
                }
            }
            if (isAdjustSheetSize && (w != plate.Width || h != plate.Height))
            {
                bag.SetFloat(PropName.Width, w);
                bag.SetFloat(PropName.Height, h);
                bag.SetFloat(PropName.PaperWidth, Math.Max(w, bag.GetFloat(PropName.PaperWidth)));
                bag.SetFloat(PropName.PaperHeight, Math.Max(h, bag.GetFloat(PropName.PaperHeight)));
                FPlate.PlateSize = new SizeF(w, h);
            }
            return fit;
        }
        #endregion
    }
}
