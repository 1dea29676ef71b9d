/*
 * Models one gutter strip of an imposition (the band at an outer edge or between two columns or
 * rows) and the marks placed in it. Its margins and anchors live in a property bag that Init seeds
 * and Load overwrites from XML. Size, LocalBox, Rect and Position all derive geometry from those
 * two margins plus the owning TImpose, which also supplies the sheet, space rule and row or column
 * counts. Draw and Draw3 render the strip through a generate agent, and Visit forwards a visitor
 * to each loaded mark.
 */
using System;
using System.Dynamic;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using Beldevo.Brabetra.Impo.Contract;

namespace Beldevo.Brabetra.Impo
{
	public class TGutter : ILocalSite, IGutter, IPropAccess
	{
		/// <summary>
		/// Owning imposition, used for Columns, Rows, its local box, the sheet and MapGutter.
		/// </summary>
		protected TImpose      FImp;
		/// <summary>
		/// Gutter index: 0 is the first outer edge, Columns or Rows is the last outer edge, and
		/// values in between are inner gutters.
		/// </summary>
		protected Int32        FNum;
		/// <summary>
		/// True means the strip's thickness is MarginT plus MarginB; false means MarginL plus
		/// MarginR.
		/// </summary>
		protected Boolean      FHorz;
		/// <summary>
		/// The setter casts to PropBag, so assigning any other IPropBag implementation throws
		/// InvalidCastException.
		/// </summary>
		public IPropBag Bag  { get { return bag; } set { bag = (PropBag)value; } }
		protected List<TPlaceObj> FMarks = new List<TPlaceObj>();
		PropBag bag = new PropBag();
		public TGutter(){}
		public TGutter(TImpose Imp, Int32 Num,Boolean Horz){ Init(Imp, Num, Horz); }
		/// <summary>
		/// Properties are read into the bag first, then aliases are applied to that same
		/// dictionary, then marks load from the node that LoadGutterXML returns; the result is
		/// always true.
		/// </summary>
		public Boolean Load(XNode Node){

			XNode SubNode = PropXML.LoadGutterXML(Node, ((PropBag)Bag).FProp);
			PropAlias.Apply(((PropBag)Bag).FProp);
			LoadMarks(SubNode);
			return true;
		}
		/// <summary>
		/// Marks come only from a "ChildElements" child; if it is missing, the list stays as it
		/// was. The cast throws if the node is not an element.
		/// </summary>
		protected virtual Boolean LoadMarks(XNode node)
		{
			XElement chlid = ((XElement)node).Element("ChildElements");
			if (chlid != null) {
				foreach (XElement obj in chlid.Elements()) {
					LoadMarks(obj, FMarks);
				}
			}
			return true;
		}
		/// <summary>
		/// The element name must match a PlaceObjType member exactly, since Enum.Parse here is
		/// case-sensitive; any failure is swallowed and the element skipped. The mark is added
		/// before its Load runs, so a mark whose Load throws still stays in FMarks.
		/// </summary>
		private void LoadMarks(XNode node, List<TPlaceObj> v)
		{
			String name = ((XElement)node).Name.ToString();
			try{
			PlaceObjType type = (PlaceObjType)Enum.Parse(typeof(PlaceObjType), name);
			TPlaceObj mark = TObjCreator(type);
			if (mark != null)
			{
				FMarks.Add(mark);
				mark.Load(node);
			}
			}
			catch{}
		}

		/// <summary>
		/// Several types share TRegMark or TBarMark, which receive the type to tell them apart;
		/// unmapped types return null and the caller skips them.
		/// </summary>
		private TPlaceObj TObjCreator(PlaceObjType Type)
		{
			switch(Type)
			{
				case PlaceObjType.RegMark: 
				case PlaceObjType.AlignMarkV:
				case PlaceObjType.AlignMarkH:
				case PlaceObjType.RunInMarkH:
				case PlaceObjType.RunInMarkV:
				case PlaceObjType.ContrastColor:
				case PlaceObjType.TrimMarkHLeft:
				case PlaceObjType.TrimMarkHRight:
				case PlaceObjType.TrimMarkVLeft:
				case PlaceObjType.TrimMarkVRight:
				case PlaceObjType.CornerMark_MC:
				case PlaceObjType.CornerMark_TRBL:
				{
					return new TRegMark(this, Type);
				}
				case PlaceObjType.Silver_Bar:
				case PlaceObjType.Pulling:
				case PlaceObjType.Dot_Lin:
				case PlaceObjType.LTV_Bar:
				case PlaceObjType.MachineWheel:
				{
					return new TBarMark(this, Type);
				}
				case PlaceObjType.Comment:
				{
					return new TCommentMark(this, Type);
				}	
				case PlaceObjType.BarCodeMark:
				{
					return new TBarCodeMark(this,Type);
				}
				case PlaceObjType.AutoSig:
				{
					return new TSigMark(this, Type);
				}
				case PlaceObjType.CnstClrBar:
				{
					return new TCustomMark(this, Type);
				}
				case PlaceObjType.CenttralLine:
				{
					return new TCentralMark(this, Type);
				}
				case PlaceObjType.FoldThreePart:
				{
					return new TFoldThreeMark(this, Type);
				}
				case PlaceObjType.FoldSingle:
				{
					return new TFoldSingleMark(this, Type);
				}
				case PlaceObjType.FoldCrossMark:
				{
					return new TFoldCross(this,Type);
				}
				default:
				{
					return null;
				}
			}
		}

		public void Visit(IVisitTpl v)
		{
			// Marks are visited in the order they were loaded.
			for (int i = 0; i < FMarks.Count; i++)
			{
				FMarks[i].Visit(v);
			}
		}
		public Int32 GutterIndex { get { return FNum; } }
		public override float Rotation()
		{
			return 0;
		}
		public override ReferencePoint ElementAnchorPoint
		{
			get { 
				return Bag.GetAnchorPoint(PropName.ANCHORPOINT);
			}
		}
		public override void Ornament(Matrix mt, ILocalSpaceRule rule)
		{
			OrnamentSymmetry(mt, rule);
		}
		public override void CoreMatrix(Matrix mt)
		{
			CoreSymmetry(mt);
		}

		public override ILocalSpace Parent()
		{
			return FImp;
		}
		public override ISheetInner Sheet()
		{
			return FImp.Sheet();
		}
		
		/// <summary>
		/// Starts from POSX and POSY, then ConvertLocal.Offset adjusts them using both anchor
		/// points and the parent's and own local boxes.
		/// </summary>
		public override void Offset(out Single x, out Single y)
		{
			x = Bag.GetFloat(PropName.POSX);
			y = Bag.GetFloat(PropName.POSY);
            ConvertLocal.Offset(Bag.GetAnchorPoint(PropName.ANCHORPOINT1), Bag.GetAnchorPoint(PropName.ANCHORPOINT), FImp.LocalBox(), LocalBox(), ref x, ref y);
		}
		public override void Offset2(out Single x, out Single y)
		{
			x = y = 0;
		}
		public float TopMargin
		{
			get
			{
				return Bag.GetFloat(PropName.MarginT);
			}
		}
		public float BottomMargin
		{
			get
			{
				return Bag.GetFloat(PropName.MarginB);
			}
		}
		public float LeftMargin
		{
			get
			{
				return Bag.GetFloat(PropName.MarginL);
			}
		}

		public float RightMargin
		{
			get
			{
				return Bag.GetFloat(PropName.MarginR);
			}
		}
		/// <summary>
		/// The parent's box supplies the extent along the strip; the thickness axis is replaced by
		/// the margin sum. Example: a horizontal inner gutter with both margins 11.338583 gets
		/// height 22.677166. The returned rectangle always starts at 0,0.
		/// </summary>
		public override RectangleF LocalBox()
		{
			Single[] box = new Single[4];
			ConvertLocal.LocalBox(FImp.LocalBox(), box);
			
			if (FHorz) {
				box[1] = Bag.GetFloat(PropName.MarginT);
				box[3] = Bag.GetFloat(PropName.MarginB) + box[1];
				box[1] = -box[1];
			}else {
				box[0] = Bag.GetFloat(PropName.MarginL);
				box[2] = Bag.GetFloat(PropName.MarginR) + box[0];
				box[0] = -box[0];
			}
			return new RectangleF(0, 0, box[2], box[3]);
		}
		
		
		/// <summary>
		/// Outer-edge gutters get 0 on their outer side, so they are one margin thick while inner
		/// gutters are two. Example: vertical Num 0 gives MarginL 0 and MarginR 11.338583. Both
		/// anchors start at BOTTOM_LEFT.
		/// </summary>
		void Init(TImpose Imp, Int32 Num, Boolean Horz)
		{
            float _MarginTL = 11.338583f, _MarginTR = 11.338583f, _MarginBL = 11.338583f, _MarginBR = 11.338583f, _MarginLT = 11.338583f, _MarginLB = 11.338583f, _MarginRT = 11.338583f, _MarginRB = 11.338583f;
			
			FImp = Imp;
			FNum = Num;
			FHorz = Horz;
			float left, right;
			if (!Horz) {
                if (Num == 0) {
					left = 0.0f;
					right= _MarginLB;
				}else if (Num == Imp.Columns)
				{
                    left = _MarginRB;
					right= 0.0f;
				}else {
                    left = _MarginLT;
                    right = _MarginRT;
				}
			}else {
				if (Num == 0) {
					left = 0;
                    right = _MarginBL;
				}else if (Num == Imp.Rows)
				{
					left = _MarginTL;
					right= 0;
				}else {
                    left = _MarginTR;
                    right = _MarginBR;
				}
			}
		
			if (FHorz)
			{
				Bag.SetFloat(PropName.MarginT, left);
				Bag.SetFloat(PropName.MarginB, right);
			}
			else
			{
				Bag.SetFloat(PropName.MarginL, left);
				Bag.SetFloat(PropName.MarginR, right);
			}
			Bag.SetAnchorPoint(PropName.ANCHORPOINT1, ReferencePoint.BOTTOM_LEFT);
			Bag.SetAnchorPoint(PropName.ANCHORPOINT, ReferencePoint.BOTTOM_LEFT);
		}
		public Single Size {
			get {
				Single left,right;
				if (FHorz) {
					left = Bag.GetFloat(PropName.MarginT);
					right = Bag.GetFloat(PropName.MarginB);
				}else {
					left = Bag.GetFloat(PropName.MarginL);
					right = Bag.GetFloat(PropName.MarginR);
				}
				// Equals the strip thickness, e.g. 11.338583 for an edge gutter and 22.677166 for
				// an inner one with the defaults.
				return left +right;
			}
		}
		/// <summary>
		/// Inner gutters also report LEFT, so this value alone does not separate them from the
		/// first vertical gutter.
		/// </summary>
		public EdgeOption OnEdge {
			get
			{
				EdgeOption on_eges = EdgeOption.LEFT;
				if (FNum == 0)
				{
					if (FHorz) 		on_eges = EdgeOption.TOP;
					else 			on_eges = EdgeOption.LEFT;
				}else if (FHorz && FNum==FImp.Rows) 		on_eges = EdgeOption.BOTTOM;
				else if (!FHorz && FNum == FImp.Columns) 	on_eges = EdgeOption.RIGHT;
				
				return on_eges;
			}
			
		}
		/// <summary>
		/// A new matrix is built from the sheet's space rule on every call.
		/// </summary>
		public Matrix GetCTM() {
			Matrix ctm = new Matrix();
			CalcMatrix(ctm,Rule());
			
			return ctm;
		}
		ILocalSpaceRule Rule()
		{
			return FImp.Sheet().SpaceRule();
		}
		/// <summary>
		/// Transforms the local box corners by the CTM to give bounds in sheet space, as x, y,
		/// width and height.
		/// </summary>
		public RectangleF Rect {
			get {
				Matrix ctm = new Matrix();
				Single[] via = new Single[4];
				CalcMatrix(ctm,Rule());
				ConvertLocal.LocalBox(LocalBox(), via);
				
				ILocalSpace.TransRect(ctm, via);
				return new RectangleF(via[0],via[1],via[2]-via[0],via[3]-via[1]);
			}
		}

		public bool WhiteSubstrate {
			get {
				// A missing property counts as false.
				if (this.Bag.IsContain(PropName.WHITESUBSTRATE)) return this.Bag.GetBool(PropName.WHITESUBSTRATE);
				else return false;
			}
		}
		
		/// <summary>
		/// The save and restore around the fill leave the agent's transform as it was after
		/// drawing.
		/// </summary>
		public void Draw(IGenerateAgent g)
		{
			Single[] size = new Single[4];
			Matrix ctm   = new Matrix();

			g.BeginObj();
			CalcMatrix(ctm,FImp.Sheet().SpaceRule());
			g.SaveTransForm();
			g.SetTransForm(ctm);

			ConvertLocal.LocalBox(LocalBox(), size);
			g.SetBrushColor(0);
			g.FillRc(new PointF(0, 0), size[2]-size[0], size[3]-size[1]);
			g.RestoreTransForm();
			g.EndObj();
		}

		/// <summary>
		/// Draws both edges of the strip plus a divider at MarginB (horizontal) or MarginL
		/// (vertical). For the last vertical gutter, MarginR is 0, so the divider falls on the
		/// right edge.
		/// </summary>
		public void Draw3(IGenerateAgent g)
		{
			Single[] size = new Single[4];
			Matrix ctm   = new Matrix();

			g.BeginObj();
			CalcMatrix(ctm,FImp.Sheet().SpaceRule());
			g.SaveTransForm();
			g.SetTransForm(ctm);

			ConvertLocal.LocalBox(LocalBox(), size);
			float part=0;
			if (FHorz)
				part = Bag.GetFloat(PropName.MarginB);
			else
				part = Bag.GetFloat(PropName.MarginL);
			if (FHorz)
			{
				g.DrawLine(new PointF(0, 0), new PointF(size[2], 0));
				g.DrawLine(new PointF(0, part), new PointF(size[2], part));
				g.DrawLine(new PointF(0, size[3]), new PointF(size[2], size[3]));
			}
			else
			{
				g.DrawLine(new PointF(0, 0), new PointF(0, size[3]));
				g.DrawLine(new PointF(part, 0), new PointF(part, size[3]));
				g.DrawLine(new PointF(size[2], 0), new PointF(size[2], size[3]));
			}
			g.RestoreTransForm();
			g.EndObj();
		}
		/// <summary>
		/// Pos needs at least three entries: start, start plus the first margin, and the end.
		/// Example: MapGutter 100 with margins 11.34 and 11.34 gives 100, 111.34 and 122.68.
		/// </summary>
		void FrontPos(Single[] Pos)
		{
			Single Begin,Width_Length;
			Single MarginB = FImp.MapGutter(FHorz,FNum);
			if (FHorz)
			{
				Begin = Bag.GetFloat(PropName.MarginT);
				Width_Length = Bag.GetFloat(PropName.MarginB);
			}
			else
			{
				Begin = Bag.GetFloat(PropName.MarginL);
				Width_Length = Bag.GetFloat(PropName.MarginR);
			}
			Pos[0] = MarginB;
			Pos[1] = MarginB + Begin;
			Pos[2] = MarginB + Begin + Width_Length;
		}
		public void Position(Single[] Pos)
		{
				FrontPos(Pos);
		}
	}
}
