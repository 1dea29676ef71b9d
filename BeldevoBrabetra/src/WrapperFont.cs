/*
 * Reads, adds and removes font records through the database context and its stored procedures.
 * EnumFonts packs the fonts as "type/name|" entries into strings a little over 7650 characters
 * long. GetAllFontInfo hands those chunks out one per call, through an enumerator held in the
 * instance. One caller must therefore start a run and drain it before another run starts on the
 * same instance.
 */
using System;
using System.Linq;
using Beldevo.Brabetra.DB;
using System.Collections.Generic;

//缺损字体表由 fontPath+"/"+fontType+"/"+fontName (+","+fontPath+"/"+fontType+"/"+fontName)*组成
 //缺损字体串之间由 | 分割

namespace Beldevo.Brabetra
{
    public  class WrapperFont : IWrapperFont
    {
        /// <summary>
        /// Live cursor over EnumFonts. GetAllFontInfo creates it when called with JTPID &lt;= 0 and
        /// disposes it when the cursor is exhausted or restarted.
        /// </summary>
        private IEnumerator<string> _fontlist;
        public IEnumerable<string> EnumFonts()
        {
            using (DBContext db = DBContext.Default())
            {
                 string temp = string.Empty;
                 // Rows arrive in descending order and each entry is prepended, so a chunk reads
                 // in ascending order. For example, fonts A/x and B/y give "A/x|B/y|".
                 foreach (var o in db.Context.DBFonts.OrderByDescending(o=>o.FontType).ThenByDescending(o=>o.FontName))
                 {
                     // TrimEnd with an empty array strips trailing whitespace, such as the padding
                     // in fixed-width columns.
                     temp = o.FontType.TrimEnd(new char[]{}) + "/" + o.FontName.TrimEnd(new char[]{}) + "|" + temp;
                     // A chunk is cut only after it passes 7650 characters, so it can exceed that
                     // by up to one entry.
                     if (temp.Length > 7650)
                     {
                         yield return temp;
                         temp = string.Empty;
                     }
                 }
                 // The remainder is always yielded, so an empty table, or a cut on the last row,
                 // still ends with one empty string.
                 yield return temp;
            }
        }

        public int AddFont(int JTPID, string fonts)
        {
            using (DBContext db = DBContext.Default())
            {
                int? retVal = 0;
                db.Context.AddFont(JTPID, fonts, ref retVal);
                if (retVal.HasValue)
                    return retVal.Value;
                return 0;
            }
        }

        public int DelFont(int JTPID, string fonts)
        {
            using (DBContext db = DBContext.Default())
            {
                int? retVal = 0;
                db.Context.DelFont(JTPID, fonts, ref retVal);
                if (retVal.HasValue)
                    return retVal.Value;
                return 0;
            }
        }

        /// <summary>
        /// JTPID &lt;= 0 resets the cursor and returns 2 with empty fonts. Each later call returns
        /// 1 with the next chunk, and finally 0, which also clears the cursor. The context opens on
        /// the first MoveNext and closes when the enumeration ends or is disposed.
        /// </summary>
        public int GetAllFontInfo(int JTPID, out string fonts)//连续返回超长串	return 0：finish，retSize：1 got fonts；2 start
        {
            if (JTPID <= 0)
            {
                fonts = string.Empty;
                if (_fontlist != null) _fontlist.Dispose();
                _fontlist = this.EnumFonts().GetEnumerator();
                return 2;
            }
            if (_fontlist.MoveNext())
            {
                fonts = _fontlist.Current;
                return 1;
            }
            _fontlist.Dispose();
            _fontlist = null;
            fonts = string.Empty;
            return 0;
        }

        /// <summary>
        /// Any exception from the context or the procedure is swallowed here and reported as 0.
        /// </summary>
        public int AddLackFont(string fonts)
        {
            try
            {
                using (DBContext db = DBContext.Default())
                {
                    int? retValue = 0;
                    db.Context.AddLackFont(fonts, ref retValue);
                    if (retValue.HasValue)
                        return retValue.Value;
                }
            }
            catch
            { }

            return 0;
        }

        public int ResetLackFont()
        {
            using (DBContext db = DBContext.Default())
            {
                int? retVal = 0;
                db.Context.ResetFont(ref retVal);
                if (retVal.HasValue)
                    return retVal.Value;
                return 0;
            }
        }
    }
}
