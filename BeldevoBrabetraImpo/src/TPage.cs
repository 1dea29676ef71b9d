using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml.Linq;
using Beldevo.Brabetra.Impo.Contract;

namespace Beldevo.Brabetra.Impo
{
    /// <summary>
    /// 页面内容的放置模式：正面（内页）或背面
    /// </summary>
    public enum PageMode
    {
        Inner,
        Back
    }

    /// <summary>
    /// A page cell of a sheet. Bag holds the cell, FrontPageBag and BackPageBag the content of each
    /// face (FrontPageContent and BackPageContent of the template): its slot PageNo, counted from
    /// 1, its anchor, rotation and offsets. Crop marks of the cell are its child elements.
    /// </summary>
    public abstract class TPage : TPlaceObj, IPage
    {
        protected int FPageNo;
        protected PropBag FFrontPageBag = new PropBag();
        protected PropBag FBackPageBag = new PropBag();
        protected List<TCropMark> FCrops = new List<TCropMark>();

        protected void Init()
        {
            SetDefaults();
        }

        public IPropBag FrontPageBag
        {
            get { return FFrontPageBag; }
        }

        public IPropBag BackPageBag
        {
            get { return FBackPageBag; }
        }

        public override bool Load(XNode Node)
        {
            XElement e = (XElement)Node;
            if (TypeID == PlaceObjType.Free)
                PropXML.LoadFreePageXML(Node, bag.FProp);
            else
                PropXML.LoadPageXML(Node, bag.FProp);
            PropAlias.Apply(bag.FProp);
            LoadContent(e.Element("FrontPageContent"), FFrontPageBag);
            LoadContent(e.Element("BackPageContent"), FBackPageBag);
            PlaceObjType type;
            foreach (XElement c in e.Elements())
            {
                if (Enum.TryParse(c.Name.ToString(), out type) &&
                    (type == PlaceObjType.CropMark || type == PlaceObjType.PageCrop || type == PlaceObjType.InnerCropMark))
                {
                    TCropMark crop = new TCropMark(this, type);
                    crop.Load(c);
                    FCrops.Add(crop);
                }
            }
            return true;
        }

        private static void LoadContent(XElement node, PropBag content)
        {
            if (node == null)
                return;
            PropXML.LoadPageContent(node, content.FProp);
            PropAlias.Apply(content.FProp);
        }

        public override void Visit(IVisitTpl v)
        {
            v.VisitPage(this);
        }

        /// <summary>
        /// The content of the face being drawn.
        /// </summary>
        protected IPropBag SideBag()
        {
            return State().isBack ? FBackPageBag : FFrontPageBag;
        }

        private int SlotOf(IPropBag content)
        {
            if (content.IsContain(PropName.PageNo))
                return content.GetInt(PropName.PageNo) - 1;
            return FPageNo;
        }

        public int TemplateNo()
        {
            return SlotOf(SideBag());
        }

        public int MaxTemplateNo()
        {
            return Math.Max(SlotOf(FFrontPageBag), SlotOf(FBackPageBag));
        }

        public int PageNo()
        {
            return State().PageNo(TemplateNo(), PartName);
        }

        public string PartName
        {
            get
            {
                if (SideBag().IsContain(PropName.PartName))
                    return SideBag().GetStr(PropName.PartName);
                if (Bag.IsContain(PropName.PartName))
                    return Bag.GetStr(PropName.PartName);
                return "A1";
            }
        }

        public bool IsZoomToFit
        {
            get { return Bag.IsContain(PropName.IsZoomToFit) && Bag.GetBool(PropName.IsZoomToFit); }
            set { Bag.SetBool(PropName.IsZoomToFit, value); }
        }

        public abstract SizeF PageSize { get; }
        public abstract int Column { get; }
        public abstract int Row { get; }

        /// <summary>
        /// Prepends to mt the mapping of the page's content (its PDF page) into the sheet.
        /// </summary>
        public abstract void ContentCTM(Matrix mt);

        public override Matrix GetCTM()
        {
            Matrix mt = new Matrix();
            ContentCTM(mt);
            return mt;
        }

        /// <summary>
        /// The scale that fits the content box, turned by rot degrees, into the page; 1 unless the
        /// page zooms to fit.
        /// </summary>
        public float GetPageScaleXY(float rot, int anchor, float ox, float oy)
        {
            if (!IsZoomToFit)
                return 1;
            RectangleF box = State().PageBBox(this);
            float w = box.Width, h = box.Height;
            if (((int)rot / 90) % 2 != 0)
            {
                w = box.Height;
                h = box.Width;
            }
            if (w <= 0 || h <= 0)
                return 1;
            SizeF size = PageSize;
            return Math.Min(size.Width / w, size.Height / h);
        }

        public IPlaceObj Crop(int inx)
        {
            return FCrops[inx];
        }

        public void VisitCrop(IVisitTpl visitor)
        {
            foreach (TCropMark crop in FCrops)
                crop.Visit(visitor);
        }
    }

    /// <summary>
    /// Where the content of a page lies in the page: ContentCTM fills it in, CalcMatrix turns it
    /// into the content's matrix on the sheet.
    /// </summary>
    public class PageContent
    {
        protected TPage FPage;

        public PageContent(TPage page)
        {
            FPage = page;
        }

        /// <summary>
        /// The anchor, a ReferencePoint value.
        /// </summary>
        public int Pos;
        public float Rotate;
        public bool IsZoomToFit;
        public float PageScaleXY = 1;
        public float OriginX;
        public float OriginY;
        /// <summary>
        /// When set, X and Y move the content from the page's centre.
        /// </summary>
        public bool Center;
        /// <summary>
        /// The content box x0,y0,x1,y1, scaled about x0,y0 when the page zooms to fit.
        /// </summary>
        public float[] Box = new float[4];
        public float OffsetX;
        public float OffsetY;
        /// <summary>
        /// The lower left corner of the content box in the page.
        /// </summary>
        public float X;
        public float Y;

        /// <summary>
        /// Prepends to mt the content's matrix: from the box's corner, scaled, turned by Rotate
        /// with the box keeping its lower left corner, moved to X+OffsetX, Y+OffsetY in the page,
        /// then placed on the sheet with the page.
        /// </summary>
        public void CalcMatrix(Matrix mt, ILocalSpaceRule rule)
        {
            FPage.CalcMatrix(mt, rule);
            float scale = IsZoomToFit ? PageScaleXY : 1;
            Matrix r = new Matrix();
            r.Rotate(Rotate);
            float[] turned = { 0, 0, Box[2] - Box[0], Box[3] - Box[1] };
            ILocalSpace.TransRect(r, turned);
            float x = X, y = Y;
            if (Center)
            {
                RectangleF page = FPage.LocalBox();
                x += page.X + (page.Width - (turned[2] - turned[0])) / 2;
                y += page.Y + (page.Height - (turned[3] - turned[1])) / 2;
            }
            mt.Translate(x + OffsetX - turned[0], y + OffsetY - turned[1]);
            mt.Rotate(Rotate);
            mt.Scale(scale, scale);
            mt.Translate(-Box[0], -Box[1]);
        }
    }
}
