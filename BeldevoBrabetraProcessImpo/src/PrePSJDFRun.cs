/*
 * Turns an imposition JDF into stored Surface resources for a job. Run loads and translates the
 * JDF and pads the page list with blank pages. It then walks every signature and sheet, and for
 * each face with content objects, GetObjs builds the placed pages and marks while AddSurface
 * creates or reuses the matching Surface. All of this runs in one read-committed transaction, and
 * the resulting surfaces become the output of a node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Beldevo.Platform;

using Beldevo.Brabetra.Stock;
using Beldevo.Brabetra.Impo;
using Beldevo.Brabetra.Impo.Render;

namespace Beldevo.Brabetra.Process.Impo
{
	public class PrePSJDFRun
	{
		private int blankPageID;

		public List<int> PageIDs { get; set; }

		public Func<LayoutController.SurfaceArgv, LayoutController.SurfaceName> GenSurfaceName { get; set; }

        public Func<string, string> MarkPath { get; set; }

		public List<Surface> ImposeSurface { get; private set; }

        /// <summary>
        /// Run fills this list before any call to GetObjs, which indexes it by each placed object's
        /// ordinal.
        /// </summary>
        private List<PageFile> pages;

		public bool Run(string jdfPath, int JobID)
        {
            PrePSJDFTranslate preps = new PrePSJDFTranslate();
			// PageIDs.Count / 6 only sets the initial capacity; with 12 page IDs the list starts
			// with room for 2 and grows as needed.
			List<Surface> resList = new List<Surface>(this.PageIDs.Count / 6);

            // A JDF that fails to load is not treated as an error: Run reports success with an
            // empty surface list.
            if (!preps.Load(jdfPath))
            {
                this.ImposeSurface = resList;
                return true;
            }

            int iRes = preps.TranslateJDF();
            // A translation result of 1 makes Run return false and leaves ImposeSurface as it was.
            if (iRes == 1)
            {
                return false;
            }

            LAYOUT layout = preps.GetLayout();
            PAGE_RANGE[] markList = preps.GetMarkList();

            DBTrans tr = DBTrans.ReadCommitted();
            tr.AutoCommit(Database =>
            {
                //初始化资源
                this.blankPageID = PageFile.Blank(Database).ID;

                long len = preps.LayoutGetTotalPage();
                // PageIDs is padded in place with the blank page so every layout position has an
                // entry. For example, with 8 layout pages and 5 IDs, 3 blank IDs are appended;
                // surplus IDs are kept.
                long dPageCount = len - this.PageIDs.Count;
                if (dPageCount > 0)
                {
                    for (int i = 0; i < dPageCount; i++)
                    {
                        PageIDs.Add(this.blankPageID);
                    }
                }
                this.pages = Database.Load(this.PageIDs).Cast<PageFile>().ToList();

                int iSigNo = 0;

                foreach (var g in layout.pSignatureArray)
                {
                    int iSheetNo=0;
                    foreach (var sheet in g.pSheetArray)
                    {
                        var sht = (SHEET)sheet;
						// A face whose content array is null gets no Surface at all, even if it
						// carries marks.
						if (sht.pFrontSurface.pContentObjArray != null)
						{
							resList.Add(this.AddSurface(Database, iSigNo, iSheetNo, false, FLOAT_RECTToArrary(sht.pFrontSurface.SurfaceContentsBox).ToJDFList(), this.GetObjs(Database, jdfPath, JobID, sht.pFrontSurface, markList, iSigNo,iSheetNo,false).ToArray()));
						}
						if (sht.pBackSurface.pContentObjArray != null)
						{
							resList.Add(this.AddSurface(Database, iSigNo, iSheetNo, true, FLOAT_RECTToArrary(sht.pBackSurface.SurfaceContentsBox).ToJDFList(), this.GetObjs(Database, jdfPath, JobID, sht.pBackSurface, markList, iSigNo,iSheetNo,true).ToArray()));
						}
						iSheetNo++;
                    }
                    iSigNo++;
				}

				if (resList.Count > 0)
                {
                    // The node is parsed from the first surface's name only, and every surface in
                    // the list is written as that node's output.
                    int nodeID = resList[0].ParseName().NodeID;

                    var node = Database.LoadNode(nodeID);
                    node.UpdateOutput(resList.ToArray());

                    Database.SubmitChanges();
                }
            });

			this.ImposeSurface = resList;
            return true;
        }

        private List<PlaceObj> GetObjs(DBContext db, string jdfPath, int JobID, SURFACE surface, PAGE_RANGE[] markList,int sigNo,int sheetNo,bool isBack)
        {
			List<PlaceObj> objs = new List<PlaceObj>();

            foreach (PLACED_OBJECT placeObj in surface.pContentObjArray)
            {
				// CopyInfo runs for every placed page, but blank pages are left out of the object
				// list.
				this.pages[(int)placeObj.lOrd].CopyInfo();
				if (!this.pages[(int)placeObj.lOrd].IsBlank())
				{
					objs.Add(new ContentObj()
					{
						Page = this.pages[(int)placeObj.lOrd],
						ClipBox = FLOAT_RECTToArrary(placeObj.ClipBox).ToJDFList(),
						CTM = MATRIXToArrary(placeObj.CTM).ToJDFList()
					});
				}
            }

			foreach (PLACED_OBJECT placeObj in surface.pMarkObjArray)
			{
				PAGE_RANGE markDef = markList[placeObj.lOrd];

				string sourceMarkFile = Path.Combine(Path.GetDirectoryName(jdfPath), Path.GetFileNameWithoutExtension(markDef.bstrFileName)) + ".pdf";
				// For example, the first signature, second sheet, back face and mark file crop.eps
				// give Mark.1.2.1.crop.pdf, which MarkPath then maps.
				string destMarkFile = MarkPath(string.Format("Mark.{0}.{1}.{2}.{3}.pdf", sigNo + 1, sheetNo + 1,Convert.ToInt32(isBack), Path.GetFileNameWithoutExtension(markDef.bstrFileName)));

				if (File.Exists(sourceMarkFile))
				{
					File.Copy(sourceMarkFile, destMarkFile, true);
				}
				else
				{
					// The fallback looks in a JDFMarksFlats folder beside the JDF. If that file is
					// also missing, File.Copy throws and the exception propagates out of Run.
					sourceMarkFile = Path.Combine(Path.Combine(Path.GetDirectoryName(jdfPath), "JDFMarksFlats"), Path.GetFileNameWithoutExtension(markDef.bstrFileName)) + ".pdf";
					File.Copy(sourceMarkFile, destMarkFile, true);
				}

				List<string> sepColor = new List<string>();
				for (int i = 0; i < markDef.lSepNum; i++)
				{
					sepColor.Add(markDef.pbstrSepName[i]);
				}

				var markInfo = new PagePDFInfo()
				{
					FileSize = 0x400,
					SepColor = sepColor.ToArray(),
					Spots = new Dictionary<string, float[]>(),
					BBox = FLOAT_RECTToArrary(placeObj.ClipBox)
				};

				// 创建标记资源
				PageFile markFile = ResourceExtension.LoadOrCreate<PageFile>(db, (byte)ResType.PagePDFInfo, PageFile.BuildName(destMarkFile, (int)markDef.PageNo + 1));
				markFile.SetJobID(JobID);

				markFile.SetInfo(markInfo);
				db.SubmitChanges();

				// 构造标记实例
				markFile.CopyInfo();

				// Marks are appended after all page objects, so they follow the pages in the
				// surface's object order.
				objs.Add(new ContentObj()
				{
					Page = markFile,
					ClipBox = FLOAT_RECTToArrary(placeObj.ClipBox).ToJDFList(),
					CTM = MATRIXToArrary(placeObj.CTM).ToJDFList()
				});
			}
			return objs;
        }

		private Surface AddSurface(DBContext db, int sigNo, int sheetNo,bool isBack, string bbox,PlaceObj[] objs)
        {
			var sf = new LayoutController.SurfaceArgv
			{
				SignatureInx = sigNo + 1,
				SheetInx = sheetNo + 1,
				isBack = isBack,
				style = WorkStyle.AutoImpo,
				sheetName = string.Empty
			};

			// GenSurfaceName must be set before Run, because it supplies the display name and the
			// node IDs used to build the surface name.
			LayoutController.SurfaceName sfName = this.GenSurfaceName(sf);

			var info = new SurfaceInfo()
			{
				EnableProofLine = false,

				SigNo = sigNo + 1,
				SheetNo = sheetNo + 1,
				IsBack = isBack,
				BBox = bbox,
				Objs = objs.ToArray(),
				DisplayName = sfName.DisplayName
			};

			string name = Surface.BuildName(sfName.NodeRowID, sfName.NodeID, sigNo + 1, sheetNo + 1, isBack);

			// LoadOrCreate reuses a surface that has the same name, so running again overwrites
			// its label and info.
			Surface f = db.LoadOrCreate<Surface>((byte)WorkResource.Surface, name);
			f.Label = sfName.DisplayName;
			f.SetInfo(info);

            return f;

        }
        public float[] FLOAT_RECTToArrary(FLOAT_RECT ll)
        {
            return new float[]{ll.fX1,ll.fY1,ll.fX2,ll.fY2};
        }

        /// <summary>
        /// The six values come out in affine order: a, b, c, d, tx, ty.
        /// </summary>
        public float[] MATRIXToArrary(MATRIX ll)
        {
            return new float[] { ll.fA, ll.fB, ll.fC, ll.fD, ll.fTX, ll.fTY };
        
        }

    }
}
