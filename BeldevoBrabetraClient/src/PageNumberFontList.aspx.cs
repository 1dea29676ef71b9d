/*
 * Lists the fonts installed on the server as INI-style text when called with act=getFontList. A
 * missing act returns an empty response, and any other value writes nothing. Only ExceptionBase is
 * caught and reported; other exceptions leave the handler.
 */
using System;
using System.Drawing;
using Beldevo.Brabetra;
using System.Web;
using System.Drawing.Text;

namespace Beldevo.Brabetra.Client
{
    public class PageNumberFontList : System.Web.UI.Page
    {
      protected HttpContext _context;
        protected void Page_Load(object sender, System.EventArgs e)
        {
            _context = HttpContext.Current;
            string queryAct;
            queryAct=Request.Params.Get("act");
             if (queryAct==null)
                return;
            try 
            {   switch (queryAct)
                {        
                    case "getFontList":
                        GetFontList();
                        break;
                }
            }  
            catch (ExceptionBase ex) 
            {
                // Clears what was written so far, then emits the error code, the stack trace and
                // the exception's own text.
                Response.ClearContent();
			    Response.Output.WriteLine(ex.ErrorCode);
                Response.Output.WriteLine(ex.StackTrace);
                ex.WriteTo(Response.Output);
            }
        }

        /// <summary>
        /// With two fonts, e.g. "Arial" and "Tahoma", the output is "[TTFont2FileMap]",
        /// "Number1=Arial", "Number2=Tahoma", then "Number=2" with no trailing newline. Numbering
        /// starts at 1 while the loop index starts at 0.
        /// </summary>
        protected void GetFontList()
        {
            InstalledFontCollection fontList = new InstalledFontCollection();
            FontFamily[] lst = fontList.Families;
            int num = lst.Length;
            _context.Response.Write("[TTFont2FileMap]\n");
            for (int i = 0; i < num; i++)
            {
                string fontname = lst[i].Name;
                string key = string.Format("Number{0}={1}\n", i + 1, fontname);
                _context.Response.Write(key);
            }
            string strnum = string.Format("Number={0}", num);
            _context.Response.Write(strnum);
        }
    }
}
