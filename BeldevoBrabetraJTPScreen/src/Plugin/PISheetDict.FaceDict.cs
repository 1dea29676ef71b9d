using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Beldevo.Workflow.Process.RIP.Ticket;

namespace Beldevo.Brabetra.JTP.Screen.Plugin {
    public partial class PISheetDict {
        /// <summary>
        /// The page overrides of a face for the RIP: the face box (OverBox, and PageBBox, which a
        /// rotation turns) and its pages, each with its file, its page number (pageNo; a page
        /// without one, below 0, is left out), its matrix (Components), its clip (ContentBBox)
        /// and whether it holds transparency.
        /// </summary>
        static Hashtable FaceDict(ISheetFace face, Func<SheetPage, int> pageNo) {
            var pages = face.Pages
                .Select(p => new { Page = p, No = pageNo(p) })
                .Where(o => o.No >= 0)
                .Select(o => new Hashtable {
                    { RipDictKey.PathName, o.Page.PathName },
                    { RipDictKey.PageNo, o.No },
                    { RipDictKey.Components, new float[][] { PageCTM(o.Page) } },
                    { RipDictKey.ContentBBox, new float[][] { PageClip(face, o.Page) } },
                    { RipDictKey.Transparency, o.Page.IsTransparency },
                }).ToList();
            return new Hashtable {
                { RipDictKey.OverBox, MatrixOper.Copy(face.BBox) },
                { RipDictKey.PageBBox, MatrixOper.Copy(face.BBox) },
                { RipDictKey.Pages, pages },
            };
        }
    }
}
