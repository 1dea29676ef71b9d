/*
 * Extension helpers for templates, sheets and rectangles. MaxPageNo walks a template with a
 * visitor and returns, for each part name, the highest MaxTemplateNo among that part's pages.
 * DrawFoldLine sets a pen width and walks one sheet with another visitor that draws the sheet's
 * lines and gutters, and guide-line marks when spot colours exist. Rect2BBox turns a rectangle
 * into corner coordinates, and ToJDFList writes such numbers as a space-separated list. PageFeed,
 * the base of the page feeders, keeps the total and consumed page counts that their MapPage
 * overrides read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Globalization;

namespace Beldevo.Brabetra.Impo
{
public static class TemplateExtension
{
	/// <summary>
	/// 返回Template中一个零件的最大码序列号。
	/// </summary>
	/// <returns></returns>
	public static Dictionary<string,int> MaxPageNo(this ITemplate obj)
	{
		var g=new GetMaxPageNo();
		obj.Visit(g);
		return g.MaxPageNo;
	}

	/// <summary>
	/// Only pages count; gutters and marks are ignored.
	/// </summary>
	class GetMaxPageNo:IVisitTpl
	{
	private Dictionary<string,int> _maxPageNo;
	public Dictionary<string,int> MaxPageNo
	{
		get
		{
			// Created on first access, so a template without pages yields an empty dictionary.
			if (_maxPageNo == null)
			{
				_maxPageNo = new Dictionary<string,int>();
			}
			return _maxPageNo;
		}
		private set
		{
			_maxPageNo = value;
		}
	}
		
	public GetMaxPageNo()
	{
		
	}
	#region IVisitTpl 成员
	public void VisitGutterH(IGutter g)
	{
		
	}

	public void VisitGutterV(IGutter g)
	{
		
	}

	public void VisitSheet(ISheet sheet)
	{
		sheet.VisitChild(this);
	}

	public void VisitImpose(IImpose impose)
	{
		impose.Visit(this);
	}

	public void VisitPage(IPlaceObj page)
	{
		var partName=((IPage)page).PartName;
		if(!MaxPageNo.ContainsKey(partName))
		{
			MaxPageNo.Add(partName,((IPage)page).MaxTemplateNo());
		}
		else
		{
			// Keeps the larger value per part, so pages of one part with 7 and 11 leave 11.
			MaxPageNo[partName]=Math.Max(MaxPageNo[partName], ((IPage)page).MaxTemplateNo());
		}
	}

	public void VisitMark(IPlaceObj mark)
	{
		
	}

	[Obsolete]
	public void VisitCutLine(ICutLine cutLine)
	{
	}
	#endregion
	}

	public static void DrawFoldLine(this ISheet obj, IGenerateAgent agent)
	{
		agent.SetGState(true);
		// The width is set once here; the pen colour is chosen again in each visit.
		agent.SetPenWidth(0.08503937f);
		var g=new DrawGutters{Agent=agent};
		// VisitSheet is called directly on this sheet, so no other sheet is drawn.
		g.VisitSheet(obj);
	}
		
	class DrawGutters: IVisitTpl
	{
	public IGenerateAgent Agent {get; set;}
	#region IVisitTpl 成员
	public void VisitGutterH(IGutter g)
	{
		// Uses a black CMYK pen when the agent has no spot colours; otherwise it uses the fixed
		// spot name at tint 1.
		if (Agent.IsSpotEmpty())
		{
			Agent.SetPenCMYK(0, 0, 0, 1);
		}
		else
		{
			Agent.SetPenSpot("PROOF200402041614", 1);
		}
		g.Draw3(Agent);
	}

	public void VisitGutterV(IGutter g)
	{
		if (Agent.IsSpotEmpty())
		{
			Agent.SetPenCMYK(0, 0, 0, 1);
		}
		else
		{
			Agent.SetPenSpot("PROOF200402041614", 1);
		}
		g.Draw3(Agent);
	}

	public void VisitSheet(ISheet sheet)
	{
		if (Agent.IsSpotEmpty())
		{
			Agent.SetPenCMYK(0, 0, 0, 1);
		}
		else
		{
			Agent.SetPenSpot("PROOF200402041614", 1);
		}

        sheet.Draw(Agent);      // 所有的线
        sheet.VisitChild(this); // 绘制居中线
	}

	public void VisitImpose(IImpose impose)
	{
		impose.Visit(this);
	}

	public void VisitPage(IPlaceObj page)
	{
	}

	public void VisitMark(IPlaceObj mark)
	{
            // Guide-line marks are drawn only when spot colours exist; with none, no mark is
            // drawn.
            if (!Agent.IsSpotEmpty())
            {
                switch (mark.TypeID)
                {
                    case PlaceObjType.GuideLine:
                        mark.Draw(Agent);   // 绘制居中线
                        break;
                    default:
                        break;
                }
            }
	}

	[Obsolete]
	public void VisitCutLine(ICutLine cutLine)
	{
	}
	#endregion
	}

	/// <summary>
	/// Returns x0, y0, x1, y1, so (10,20) with size 100×50 gives 10,20,110,70.
	/// </summary>
	public static float[] Rect2BBox(this RectangleF obj)
	{
		var p=obj.Location;
		var q=p+obj.Size;
		return new[]{p.X, p.Y, q.X, q.Y};
	}

	/// <summary>
	/// Uses five decimals and the invariant culture, so the separator is always '.'. For example,
	/// 1.5 and 2 give "1.50000 2.00000".
	/// </summary>
	public static string ToJDFList( this float[] obj)
	{
		return string.Join(" ", obj.Select(e=>e.ToString("F5", CultureInfo.InvariantCulture)).ToArray());
	}
}
}

namespace Beldevo.Brabetra.Impo.Render
{
	/*
	 *
	 *  订钉 -    unit        = k into 1 ;       perfectbind
	 *  无线胶 -  unit		= k into 1 ;       perfectbind
	 *  骑订 -    unit      = k * 2 into 1;    saddlestitch
	 *  骑插订 -  unit      = k * 2 into 1;    saddleinstitch
	 *  单骑正插 - unit     = k * 2 into 1;    stackinsaddle
	 *  骑复订 -  unit		= k * 2 into 1;	   linesaddlestitch
	 *  平订 -    unit		= 2 into 1;        offsetstitch
	 *
	 */

	public abstract class PageFeed : IPageFeed
	{
    
	#region IPageFeed 成员

	abstract public int[] MapPage(int count);

	/// <summary>
	/// Callers advance the count after MapPage, so the next call maps the next signature.
	/// </summary>
	public virtual void Consume(int Count)
	{
		FConsume += Count;
	}

    public void ReSetFConsume()
    {
        FConsume = 0;
    }

	public int TotalPages
	{
		get
		{
			return FCount;
		}
		set
		{
			FCount = value;
		}
	}

	/// <summary>
	/// True only when consumed exactly equals total.
	/// </summary>
	public bool Exhaust()
	{
		return FCount == FConsume;
	}

	/// <summary>
	/// Uses float division, so an FCount of 0 gives NaN or infinity instead of throwing.
	/// </summary>
	public float Percent()
	{
		return (float)FConsume / (float)FCount;
	}

	#endregion

	protected int FCount;	// 总页数 ，有些系统由于制版的方式不同，需要控制
	protected int FConsume;	// 已消耗 同上面
        protected bool m_bDBT = false;        // 两本菇跳书目前针对骑腩骑翻算法影响

	/// <summary>
	/// When set, FeederOffsetStitch maps consecutive pairs instead of one page per band.
	/// </summary>
	public void SetDBT(bool bDBT)
	{
		m_bDBT = bDBT;      
	}
	}
}
