/*
 * Turns collected content-page infos into surface objects, loading each page resource. They are
 * appended to the caller's list: indexed pages first in ascending index, then unindexed pages in
 * collection order.
 */
using Beldevo.Brabetra.Stock;
using System.Collections.Generic;
using System.Linq;

namespace Beldevo.Brabetra.Process
{
    internal class PlaceContentObj : PlaceObj
    {
        List<ContentObjInfo> _objList;

        public PlaceContentObj(List<ContentObjInfo> objList)
        {
            _objList = objList;
        }

        public void AddObjs(DBContext ctx, ref List<ContentObj> surfaceObjs)
        {
            // Keyed by index, so two pages with the same index make Add throw ArgumentException.
            Dictionary<int, ContentObj> orderObjs = new Dictionary<int, ContentObj>();       //用于存放有序的页面
            List<ContentObj> otherObjs = new List<ContentObj>();
            foreach (ContentObjInfo info in _objList)
            {
                ContentObj _contentObj = new ContentObj();
                _contentObj.isMark = info.isMark;
                _contentObj.CTM = info.strCTM;
                _contentObj.ClipBox = info.strClipBox;
                _contentObj.ResID = (int)info.nPageID;
                _contentObj.Page = (PageFile)ResourceExtension.Load(ctx, _contentObj.ResID);

                // -1 marks a page with no fixed slot. For example, indices 5, -1, 2 give the order
                // 2, 5, then the -1 page.
                if (info.nIndex == -1)
                {
                    otherObjs.Add(_contentObj);
                }
                else
                {
                    orderObjs.Add(info.nIndex, _contentObj);
                }
            }
            foreach (KeyValuePair<int, ContentObj> pair in orderObjs.OrderBy(d => d.Key))
            {
                surfaceObjs.Add(pair.Value);
            }
            foreach (ContentObj contentObj in otherObjs)
            {
                surfaceObjs.Add(contentObj);
            }
        }
    }
}
