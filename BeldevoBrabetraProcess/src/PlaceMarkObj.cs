/*
 * Registers each generated mark PDF as a temporary PDF resource and inserts it into the surface
 * object list at its recorded slot.
 */
using Beldevo.Brabetra.Stock;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Beldevo.Brabetra.Process
{
	 class PlaceMarkObj : PlaceObj
	{
		 /// <summary>
		 /// Identity matrix, because each mark PDF is generated at full surface size.
		 /// </summary>
		 const string _strMarkFileCTM = "1 0 0 1 0 0";
        List<MarkObjInfo> _objList;

		public PlaceMarkObj(List<MarkObjInfo> objList)
        {
            _objList = objList;
        }

        public void AddObjs(DBContext ctx, ref List<ContentObj> Obj)
        {
            foreach (MarkObjInfo info in _objList)
            {
                // The resource is found or created by file name, then given the PDF info and job,
                // and submitted before its ID is read.
                PageFile _resFile = (PageFile)ResourceExtension.LoadOrCreate<PageFile>(ctx, (byte)ResType.PICA_TMP_PDF, info.strFileName);
                _resFile.SetInfo(info.info);
                _resFile.SetJobID(info.nJobID);

                ctx.SubmitChanges();

                ContentObj _contentObj = new ContentObj();
                _contentObj.CTM = _strMarkFileCTM;
                _contentObj.ClipBox = string.Format(CultureInfo.InvariantCulture,"{0} {1} {2} {3}", info.info.BBox[0], info.info.BBox[1], info.info.BBox[2], info.info.BBox[3]);
                _contentObj.ResID = _resFile.ID;
                _contentObj.Page = _resFile;

                // Slots beyond the current end of the list are appended. Marks arrive in rising
                // index order: with two content objects, marks 0 and 3 end up at positions 0 and
                // 3, the first inserted at 0 and the second appended.
                if(info.nIndex >= Obj.Count)
                {
                    Obj.Add(_contentObj);
                }
                else
                {
                    Obj.Insert(info.nIndex, _contentObj);
                }

            }
	 }
    }

}
