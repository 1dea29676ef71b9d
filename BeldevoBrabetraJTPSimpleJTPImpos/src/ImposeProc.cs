/*
 * Runs one imposition step. It turns a job's ordered page IDs and one or more loaded templates
 * into imposed sheet surfaces through LayoutController. It can then merge those surfaces into one
 * PDF and record the result in the database and JDF. Process first reads ImpoParam and works out
 * the first source file name for naming. It then either hands off to StartRunPrePS or loads the
 * templates, stamps the comment onto plate marks while collecting custom mark names, pads each
 * part's pages to fill whole template rounds, validates mark settings and builds binding-specific
 * creep and feed objects. The CustomMarkNames field is filled during that template pass and read
 * by the CheckMix helpers, so the pass must come first. Every non-success path returns 1, most
 * after a message through param.cb, and success returns 0.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Beldevo.Collections;
using Beldevo.Brabetra;
using Beldevo.Brabetra.DB;
using Beldevo.Brabetra.Impo;
using Beldevo.Brabetra.Impo.Render;
using Beldevo.Brabetra.JTP;
using Beldevo.Brabetra.Process;
using Beldevo.Brabetra.Process.Impo;
using Beldevo.Brabetra.Stock;
using Beldevo.Workflow.Document;
using Beldevo.Workflow.Process;
using Microsoft.Win32;
using global::Elecroc.AdobeGenPreview;

namespace Beldevo.Brabetra.JTP.SimpleJTP.Impose { 
    /// <summary>
    /// Process is the entry point; the two nested visitor classes and the private methods are its
    /// helpers.
    /// </summary>
    class ImposeProc : ISimpleProc {
        
        /// <summary>
        /// Names of custom marks gathered from all loaded templates by ResolveComment in Process;
        /// isCustomMarkLost, isCustomMarkMixed and isPageCustomMixed read it, so it must be filled
        /// before CheckMix runs.
        /// </summary>
        private List<string> CustomMarkNames = new List<string>();

        /// <summary>
        /// Template visitor that writes the job comment onto plate and plate-code marks and records
        /// the name of each custom mark it meets, reaching marks by descending through impose and
        /// sheet nodes.
        /// </summary>
        class CommentResolver:IVisitTpl {
            public string Comment { get; set; }
            /// <summary>
            /// Filled in visiting order; a name appears once per custom mark, so duplicates are
            /// kept.
            /// </summary>
            public List<string> CustomMarkNames = new List<string>();
            #region IVisitTpl 成员

            [Obsolete]
            public void VisitCutLine(ICutLine cutLine) {
            }

            public void VisitGutterH(IGutter g) {
            }

            public void VisitGutterV(IGutter g) {
            }

            /// <summary>
            /// Hands the visitor back to the impose node so its contents are visited too.
            /// </summary>
            public void VisitImpose(IImpose impose) {
                impose.Visit(this);
            }

            /// <summary>
            /// Plate and plate-code marks get the comment in their property bag under MarkComment;
            /// custom marks contribute their MarkName; every other mark type is left untouched.
            /// </summary>
            public void VisitMark(IPlaceObj mark) {
                switch (mark.TypeID) {
                    case PlaceObjType.PlateCode:
                    case PlaceObjType.Plate:
                        ((IPropAccess)mark).Bag[PropName.MarkComment] = Comment;
                        break;
                    case PlaceObjType.CustomMark:
                        CustomMarkNames.Add(((IPropAccess)mark).Bag[PropName.MarkName]);
                        break;
                    default:
                        break;
                }
            }

            public void VisitPage(IPlaceObj page) {
            }

            /// <summary>
            /// Descends into the sheet's children, which is how marks on a sheet reach VisitMark.
            /// </summary>
            public void VisitSheet(ISheet sheet) {
                sheet.VisitChild(this);
            }

            #endregion

         
        }

        /// <summary>
        /// Template visitor that refits each visited sheet to the real page size and remembers
        /// whether any sheet could not be refitted.
        /// </summary>
        class AdjustByRealPageResolver : IVisitTpl {

            /// <summary>
            /// Target page size, taken from LayoutController.RealPageSize in Process.
            /// </summary>
            public SizeF RealPageSize { get; set; }
            /// <summary>
            /// Passed through to AdjustByRealPage; Process fills it from p.AutoFitSurface.
            /// </summary>
            public bool IsAdjustSheetSize { get; set; }

            /// <summary>
            /// Latches to true once any sheet fails and is never reset within one resolver.
            /// </summary>
            public bool ImposeCountNotRight { get; private set; }

            #region IVisitTpl 成员

            [Obsolete]
            public void VisitCutLine(ICutLine cutLine) {
            }

            public void VisitGutterH(IGutter g) {
                
            }

            public void VisitGutterV(IGutter g) {
               
            }

            public void VisitImpose(IImpose impose) {
            }

            public void VisitMark(IPlaceObj mark) {
               
            }

            public void VisitPage(IPlaceObj page) {
                
            }

            /// <summary>
            /// A false result marks the template as unable to take the real page size; later sheets
            /// in the same template are still adjusted.
            /// </summary>
            public void VisitSheet(ISheet sheet) {
                var succ = sheet.AdjustByRealPage(RealPageSize, IsAdjustSheetSize);
                if (!succ) {
                    ImposeCountNotRight = true;
                }
            }
            #endregion
        }

        /// <summary>
        /// Runs a fresh resolver over each template in order and returns the index of the first
        /// template with a failing sheet, or -1 when all fit. Example: with three templates where
        /// only the second fails, the result is 1 and the third is never visited. Since
        /// LoadTemplates keeps the order of p.Templates, Process uses this index to name the
        /// template path in its error.
        /// </summary>
        private static int ResolveAdjustByRealPage(List<ITemplate> tpls, SizeF realPageSize, bool isAdjustSheetSize) {
            int inx = 0;
                foreach (var tpl in tpls) {
                    AdjustByRealPageResolver resolver = new AdjustByRealPageResolver() {
                        RealPageSize = realPageSize,
                        IsAdjustSheetSize = isAdjustSheetSize
                    };
                    tpl.Visit(resolver);
                    if (resolver.ImposeCountNotRight) {
                        return inx;
                    }
                    inx++;
                }
            return -1;
        }

        /// <summary>
        /// Stamps the comment into one template's plate marks and returns the custom mark names
        /// found in that template.
        /// </summary>
        private static List<string> ResolveComment(ITemplate tpl, string comment) {
            CommentResolver resolver = new CommentResolver() { Comment = comment };
            tpl.Visit(resolver);
            return resolver.CustomMarkNames;
        }

        /// <summary>
        /// Returns 0 on success and 1 on failure; during the run the callbacks handed to
        /// LayoutController pass surfaces to doc and progress to the operation.
        /// </summary>
        public int Process(SimpleHost hold, ref SimpleProcItem param) {



            // procID and reportprg both come from the origin operation item: its NodeRowID
            // identifies the node, and the item itself is used for progress, messages and the JDF
            // path.
            int procID = ((OperItem)param.item.Origin).NodeRowID;
            OperItem reportprg = (OperItem)param.item.Origin;
            ImpoParam p = (ImpoParam)param.param;
            List<Int32> pages = p.PageIDs.ToList();
            // The operation found in the step dictionary supplies the job, node and process IDs
            // used for paths, names and database writes.
            OperItem oper = param.item.StepDict().Find<OperItem>();
            string markPath = ExtPoint.Services.Find<ISystemPath>().JobLayoutPath((int)oper.JobID);
           
            

            // Its Ready calls hand generated surface IDs on by index; on most failures a single
            // item with data 0 is given at index 0.
            IDocAdapter2 doc = (IDocAdapter2)param.item.Ancestor().Product();
            string firstFileName="";
            // The first non-blank page names the outputs after its source file; if all pages are
            // blank the blank page name is used, and with no pages the name stays empty.
            if (pages.Count > 0) {
                int inx;
                int blankPageId = LayoutController.BlankPageID();
                // The loop body is empty: it only moves inx past leading blank IDs, e.g. [blank,
                // blank, 57] stops at inx 2, so the name comes from page 57.
                for (inx = 0; inx < pages.Count && pages[inx] == blankPageId; inx++) { 
                
                }
                if (inx >= pages.Count) {
                    firstFileName=Resource.BlankPageName;
                }else{
                    firstFileName=GetFristFileName(pages[inx]);
                }

            }

            //预印模式，直接生成PDF文件，把模板拷出一份当做普通模板运行，不走接下来的流程。
            if (p.IsPrePS) {
                return StartRunPrePS(doc,p,param,pages,markPath,oper,reportprg,procID, firstFileName);
            }
            
             
             
            // Odd and even pages get separate X/Y shifts from MoveOdd and MoveEven, indexed by
            // OFFSET_X and OFFSET_Y; the bleed limits go to the same adjuster.
            RenderEngine engine = new RenderEngine() {
                Adjuster = new TPageAdj() {
                    OddAdj = new PointF(p.MoveOdd[ImpoParam.OFFSET_X], p.MoveOdd[ImpoParam.OFFSET_Y]),
                    EvenAdj = new PointF(p.MoveEven[ImpoParam.OFFSET_X], p.MoveEven[ImpoParam.OFFSET_Y]),
                    BleedMax = p.BleedMax,
                    BleedVal = p.BleedVal,
                }
            };
            List<ITemplate> tpls;
            try {
                // Fails with IOException on the first template that cannot load, after Liked has
                // reported which one; the step then ends with 1.
                tpls = LoadTemplates(p.Templates, param);
            } catch (IOException ) {
                doc.Ready(0, new DocItemValue() { ItemData = 0 });
                return 1;
            }
            // Must come before CheckMix, because the mark checks read the names collected here
            // across all templates.
            foreach (ITemplate t in tpls) {
                List<string> markNames = ResolveComment(t, p.Comment);
                foreach (string name in markNames) {
                    CustomMarkNames.Add(name);
                }
                
            }
            // Groups the page IDs by part name; pages without a part name fall under the empty
            // key.
            Dictionary<string, List<int>> evenPartNamePageId = LayoutController.PartNamePageID(pages);
            bool isPartNameEmpty = false;
            int pageMax = 0;
            // One dictionary per template, in template order, mapping each part name to a page
            // number; that value plus one is used below as the number of pages the template takes
            // for that part.
            List<Dictionary<string, int>> eachMax = (from o in tpls
                                                     select o.MaxPageNo()).ToList();



            // All over an empty dictionary is true, so having no groups counts as having no part
            // names. Pages must be either all without part names or all with them; a mix is
            // rejected below.
            isPartNameEmpty = evenPartNamePageId.All(o => string.IsNullOrEmpty(o.Key));
            bool allNotNull = false;
            if (!isPartNameEmpty) {
                allNotNull = evenPartNamePageId.All(o => !string.IsNullOrEmpty(o.Key));
            }
            if (!isPartNameEmpty && !allNotNull) {
                param.cb.ReportMsg(Resource.PartNameNotMatch, MessageType.Error);
                doc.Ready(0, new DocItemValue() { ItemData = 0 });
                return 1;
            }
            //如果都为空，先将数据放到A1字段保证是有数据的，这样在之后的合版进行操作时可以不用判断是否有数据。
            if (isPartNameEmpty) {
                List<int> emptyPageId = evenPartNamePageId[string.Empty];
                evenPartNamePageId.Remove(string.Empty);
                evenPartNamePageId["A1"] = emptyPageId;
            }

            // Part names must match both ways: each part used by any template must exist among the
            // pages (checked first), and each page part must appear in every template.
            if (!isPartNameEmpty) {
                foreach (var m in eachMax) {
                    foreach (var n in m) {
                        if (!evenPartNamePageId.ContainsKey(n.Key)) {
                            param.cb.ReportMsg(string.Format(Resource.PartNameNotFoundInRes, n.Key), MessageType.Error);
                            doc.Ready(0, new DocItemValue() { ItemData = 0 });
                            return 1;
                        }
                        
                    }
                }

                foreach (var k in evenPartNamePageId) {
                    foreach (var m in eachMax) {
                        if (!m.ContainsKey(k.Key)) {
                            param.cb.ReportMsg(string.Format(Resource.PartNameNotFoundInTemplate, k.Key), MessageType.Error);
                            doc.Ready(0, new DocItemValue() { ItemData = 0 });
                            return 1;
                        }
                       
                    }
                }
            }


            
            // Lazy query enumerated twice below: each element's Count is read as that element is
            // produced, so blanks appended later in the same pass do not change the key being
            // handled.
            var keysCollection = from item in evenPartNamePageId
                                 select new { PartName = item.Key, Count=item.Value.Count};

            
            // sumMax adds up how many pages the templates can hold, cycling through them in order;
            // pageMax counts the templates needed and later becomes the controller's
            // TemplateCount.
            int sumMax = 0;
            
            if (isPartNameEmpty) {
                // Example: one template taking 16 pages and 40 pages of content run three rounds,
                // sumMax 48 and pageMax 3, so 8 blanks are appended below. Two templates of 16 and
                // 8 pages alternate 16, 24, 40 and need no blanks.
                while (sumMax < pages.Count) {
                    int eachRange = eachMax[pageMax % eachMax.Count].Count;
                    
                    //判断模板是否存在只有1页居中页的面(因为生成拼版计算总数的时候减了1)
                    //解决极端情况导致程序死循环问题
                    if (eachRange == 0) {
                        param.cb.ReportMsg(string.Format(Resource.TemplateContainOnePage), MessageType.Error);
                        return 1;
                    
                    }
                    sumMax += eachMax[pageMax % eachMax.Count].Max(o => o.Value) + 1;
                    pageMax++;
                }
                // sumMax now holds the shortfall, which cannot be negative because the loop stops
                // only once capacity reaches the page count.
                sumMax -= pages.Count;
                if (sumMax != 0) {
                    // With NoBlankAdd the pages must fill the templates exactly; otherwise blank
                    // page IDs pad the end and a warning gives their number.
                    if (p.NoBlankAdd) {
                        param.cb.ReportMsg(Resource.TemplateNumError, MessageType.Error);
                        return 1;
                    }
                    int blankId = LayoutController.BlankPageID();
                    for (int j = 0; j < sumMax; j++) {
                        pages.Add(blankId);
                    }
                    param.cb.ReportMsg(string.Format(Resource.Add_Blank_Warn, sumMax), MessageType.Warning);
                }
            } else {
                // autoAdd records whether any part needed padding, so NoBlankAdd is enforced once
                // after all parts are handled.
                bool autoAdd = false;
                foreach (var key in keysCollection) {
                    int partSum = 0;
                    int count = 0;
                    int inx = 0;
                    //计算每个部分需要多少个模板才能覆盖所有数据
                    while (partSum < key.Count) {
                        partSum += (eachMax[inx % eachMax.Count][key.PartName] + 1);
                        count ++;
                        inx ++;
                    }
                    // Every part is laid out over this same number of templates, the largest count
                    // any single part needs.
                    pageMax = Math.Max(pageMax, count);
                }
                int blankId = LayoutController.BlankPageID();
                // Second pass pads each part until it fills exactly pageMax templates. Example:
                // pageMax 2, templates taking 8 pages of part A, and A holding 4 pages. After the
                // first template partSum is 8, so 4 blanks are added. After the second it is 16,
                // so 16 - 4 - 4 = 8 more are added. The third step has count 3 > 2 and stops,
                // leaving 16 pages.
                foreach (var key in keysCollection) {
                    int partSum = 0;
                    int count = 0;
                    int blankSum = 0;
                    int addBlank = 0;
                    int inx = 0;
                    while (true) {

                        int plusCount = eachMax[inx % eachMax.Count][key.PartName] + 1;
                        partSum += plusCount;
                        count ++;
                        // Blanks are added only once capacity exceeds the part's pages, and
                        // subtracting blankSum adds only the ones not yet appended; if capacity
                        // equals the page count exactly at pageMax, nothing is added.
                        if (partSum > key.Count) {
                            if (count > pageMax) {
                                break;
                            }
                            autoAdd = true;
                            addBlank = (partSum - key.Count) - blankSum;
                            blankSum += addBlank;
                            for (int i = 0; i < addBlank; i++) {
                                evenPartNamePageId[key.PartName].Add(blankId);
                            }
                        }
                        inx++;
                    }
                    // The per-part warning only appears when blanks are allowed; with NoBlankAdd
                    // the error below ends the step instead.
                    if (blankSum > 0 && !p.NoBlankAdd) {
                        param.cb.ReportMsg(string.Format(Resource.Part_Add_Blank_Warn, key.PartName, blankSum), MessageType.Warning);
                    }
                }
                if (autoAdd && p.NoBlankAdd) {
                    param.cb.ReportMsg(Resource.TemplateNumError, MessageType.Error);
                    doc.Ready(0, new DocItemValue() { ItemData = 0 });
                    return 1;
                }
            }

            // Returns true when a problem was found and already reported.
            if (CheckMix(p, param)) {
                doc.Ready(0, new DocItemValue() { ItemData = 0 });
                return 1;
            };

            // Without part names a single Creeper and Feeder cover all pages; with part names, one
            // creeper and one feeder per part go into PartCreeper and PartFeeder, keyed like
            // PartNamePageIDs.
            engine.NoPartName = isPartNameEmpty;
            #region 依据方式各种new
            // Perfect binding uses the perfect-bind creep and feeder; other bindings use saddle
            // creep initialised from 0 with the page count, plus a feeder picked by binding. Inner
            // creep feeds cx/cy and outer creep csx/csy, by X and Y index.
            if (p.Binding == BindingMethod.Perfect) {
                if (isPartNameEmpty) {
                engine.Creeper = new CreepPerfect() {
                    cx = p.InnerCreep[ImpoParam.OFFSET_X],
                    cy = p.InnerCreep[ImpoParam.OFFSET_Y],
                    csx = p.OuterCreep[ImpoParam.OFFSET_X],
                    csy = p.OuterCreep[ImpoParam.OFFSET_Y]
                };
                engine.Feeder = new FeederPerfectBind { TotalPages = pages.Count };
                } else {
                    engine.PartCreeper = new Dictionary<string, IPageCreep>();
                    engine.PartFeeder = new Dictionary<string, IPageFeed>();
                    foreach (var item in evenPartNamePageId) {
                        
                        engine.PartCreeper.Add(item.Key, new CreepPerfect() {
                            cx = p.InnerCreep[ImpoParam.OFFSET_X],
                            cy = p.InnerCreep[ImpoParam.OFFSET_Y],
                            csx = p.OuterCreep[ImpoParam.OFFSET_X],
                            csy = p.OuterCreep[ImpoParam.OFFSET_Y]
                        });
                        engine.PartFeeder.Add(item.Key, new FeederPerfectBind { TotalPages = item.Value.Count });
                    }
                }
            } else {
                if (isPartNameEmpty) {
                engine.Creeper = new CreepSaddle() {
                    cx = p.InnerCreep[ImpoParam.OFFSET_X],
                    cy = p.InnerCreep[ImpoParam.OFFSET_Y],
                    csx = p.OuterCreep[ImpoParam.OFFSET_X],
                    csy = p.OuterCreep[ImpoParam.OFFSET_Y]
                };
                ((CreepSaddle)engine.Creeper).Init(0, pages.Count);
                if (p.Binding == BindingMethod.SaddleStitch) {
                    engine.Feeder = new FeederSaddleStitch() { TotalPages = pages.Count };
                } else if (p.Binding == BindingMethod.LineSaddleStitch) {
                    engine.Feeder = new FeederLineSaddleStitch() { TotalPages = pages.Count };
                    ((FeederLineSaddleStitch)engine.Feeder).SetGroupCount(p.LineGroupNum);
                } else if (p.Binding == BindingMethod.StackStich) {
                    engine.Feeder = new FeederOffsetStitch { TotalPages = pages.Count };
                    // Stack stitching also has CheckBeforeRun configure the feeder from the loaded
                    // templates.
                    CheckBeforeRun.FeederSetDBT(tpls, engine.Feeder);
                } else if (p.Binding == BindingMethod.InflexedStitch) {
                    engine.Feeder = new FeederSaddleInStitch { TotalPages = pages.Count };
                } else if (p.Binding == BindingMethod.StackAndSaddleStich) {
                    engine.Feeder = new FeederStackInSaddle { TotalPages = pages.Count };
                }
                } else {
                    engine.PartCreeper = new Dictionary<string, IPageCreep>();
                    engine.PartFeeder = new Dictionary<string, IPageFeed>();
                    foreach (var item in evenPartNamePageId) {
                        
                        engine.PartCreeper.Add(item.Key, new CreepSaddle() {
                            cx = p.InnerCreep[ImpoParam.OFFSET_X],
                            cy = p.InnerCreep[ImpoParam.OFFSET_Y],
                            csx = p.OuterCreep[ImpoParam.OFFSET_X],
                            csy = p.OuterCreep[ImpoParam.OFFSET_Y]
                        });
                        ((CreepSaddle)engine.PartCreeper[item.Key]).Init(0, item.Value.Count);
                        if (p.Binding == BindingMethod.SaddleStitch) {
                            engine.PartFeeder.Add(item.Key, new FeederSaddleStitch() { TotalPages = item.Value.Count });
                        } else if (p.Binding == BindingMethod.LineSaddleStitch) {
                            engine.PartFeeder.Add(item.Key, new FeederLineSaddleStitch() { TotalPages = pages.Count });
                            ((FeederLineSaddleStitch)engine.PartFeeder[item.Key]).SetGroupCount(p.LineGroupNum);
                        } else if (p.Binding == BindingMethod.StackStich) {
                            engine.PartFeeder.Add(item.Key, new FeederOffsetStitch { TotalPages = pages.Count });
                            CheckBeforeRun.FeederSetDBT(tpls, engine.PartFeeder[item.Key]);
                        } else if (p.Binding == BindingMethod.InflexedStitch) {
                            engine.PartFeeder.Add(item.Key, new FeederSaddleInStitch { TotalPages = pages.Count });
                        } else if (p.Binding == BindingMethod.StackAndSaddleStich) {
                            engine.PartFeeder.Add(item.Key, new FeederStackInSaddle { TotalPages = pages.Count });
                        }
                    }
                }
            }
            #endregion
            // Captured by SurfaceGen: surfaces are numbered 0, 1, 2 in the order the controller
            // produces them.
            int docInx = 0;
            // Shared with ReportSizeNotMatch: once a page fails the size check it stays false, and
            // later calls skip checking and report nothing more.
            bool result = true;
            // The lambdas below are the controller's hooks for mark paths, preview files, surface
            // names, handing on surfaces, progress and page size checks.
            var c = new LayoutController {
                Engine = engine,
                isDrawFold = p.DrawFold,
                Templates = tpls,
                TemplateCount = pageMax,
                PageIDs = pages,
                JobID = (int)oper.JobID,
                PreviewResolution = p.PreviewResolution,
                SignatureInx = p.SignatureNum,
                NodeID = procID,
                isEmbedFont = p.EmbedFont,
                PartNamePageIDs = evenPartNamePageId,
                NoPartName = isPartNameEmpty,
                IsZoomToFit = p.IsZoomToFit,
                IsBooklet = false,   
                MarkPath = s => {
                    // Example: ProcID 255, NodeID 7 and name a.pdf give ff_7_a.pdf inside the job
                    // layout folder, because the process ID is written in lowercase hex.
                    s = string.Format("{0:x}_{1}_{2}", oper.ProcID, oper.NodeID, s);
                    return Path.Combine(markPath, s);
                },
                SavePreview = (img, sigNo, sheetNo, isBack) => {
                    string comd = "{0}_Signature{1}_Sheet{2}_{3}_Pre.jpg";

                    // Example: node 7, signature 1, sheet 2, back side gives
                    // 7_Signature1_Sheet2_Back_Pre.jpg; StartRunPrePS builds the same names for
                    // its previews.
                    string fileName = string.Format(comd, oper.NodeID, sigNo, sheetNo, isBack ? "Back":"Front");
                    fileName = Path.Combine(markPath, fileName);
                    img.Save(Path.GetFullPath(fileName), ImageFormat.Png); // GDI+ opens the file by its name itself
                },
                GenSurfaceName = argv => {
                    // Surface names come from the current signature, sheet, side, work style and
                    // sheet name via GenSurfaceName.
                    return GenSurfaceName(oper, p, pages, argv.SignatureInx, argv.SheetInx, argv.isBack, argv.style, firstFileName, argv.sheetName);
                },
                SurfaceGen = id => {
                    doc.Ready(docInx++, new DocItemValue() { ItemData = id });
                },
                ReportProgress = val => {
                    // val is a fraction; 0.375 is sent as NewImpose/37 because the cast truncates.
                    reportprg.Oper.ReportPrg(string.Format("NewImpose/{0}", (int)(val * 100f)));
                },
                ReportSizeNotMatch = (filename,pageNo, widthgap, heightgap) => {
                    if (result) {
                        // Checks happen only when CheckPageSize is set; otherwise the callback
                        // just returns the current result.
                        if (p.CheckPageSize) {
                            // Four-digit page number, e.g. page 7 is shown as 0007.
                            string pageNumber = pageNo.ToString("D4");
                            // A gap passes while its size exceeds twice CheckTolerance by less
                            // than 0.001. With tolerance 0.5, a width gap of 1.0 passes but -1.2
                            // fails. A negative gap is reported as the page being bigger, a
                            // positive one as smaller.
                            if (Math.Abs(widthgap) - p.CheckTolerance * 2 >= 0.001) {
                                string error = "";
                                if (widthgap < 0) {
                                    error = string.Format(Resource.PageWidthBigger, filename, pageNumber);
                                } else {
                                    error = string.Format(Resource.PageWidthSmaller, filename, pageNumber);
                                }
                                reportprg.Oper.ReportOpInfo(Resource.ImposeName,error , (byte)OperException.ERROR);
                                result = false;
                            }
                            if (Math.Abs(heightgap) - p.CheckTolerance * 2 >= 0.001) {
                                string error = "";
                                if (heightgap < 0) {
                                    error = string.Format(Resource.PageHeightBigger, filename, pageNumber);
                                } else {
                                    error = string.Format(Resource.PageHeightSmaller, filename, pageNumber);
                                }
                                reportprg.Oper.ReportOpInfo(Resource.ImposeName, error, (byte)OperException.ERROR);
                                result = false;
                            }
                        }
                    }
                    return result;
                },
            };


        
            // An abort of the work item is passed to the controller through isAbort; after Run,
            // isAborted is checked to report it.
            param.item.StatusChanged += (o, a) => {
                if (WorkItem.IsAbort(a.Changed)) {
                    c.isAbort = true;
                }
            };

            try {
                // Needs c.RealPageSize(), so refitting happens after the controller is built and
                // before Run.
                if (p.AutoFitImpose) {
                    int prbInx = ResolveAdjustByRealPage(tpls, c.RealPageSize(), p.AutoFitSurface);
                    if (prbInx != -1) {
                        param.cb.ReportMsg(string.Format(Resource.ImposeCountNotRight, p.Templates[prbInx]), MessageType.Error);
                        doc.Ready(0, new DocItemValue() { ItemData = 0 });
                        return 1;
                    }
                }
                // Run lays out the surfaces through the callbacks; isAborted is checked before
                // isError, and an error returns 1 without a message here.
                c.Run();
                if (c.isAborted) {
                    param.cb.ReportMsg(Resource.Abort, MessageType.Error);
                    return 1;
                } else if (c.isError) {
                    return 1; 
                } else {
                    // Merges all surfaces into <name>_Surface.pdf in the job layout folder; a
                    // nonzero MergeSheet result counts as failure, and it also reports a
                    // booklet-trim flag and an image list.
                    if (p.IsMergePdf) {
                        string mergeOutPDfName = Path.Combine(markPath, 
                            string.Format("{0}_Surface.pdf", GenPdfName(oper, p, firstFileName).DisplayName));
                        bool isBookletTrim = false;
                        List<string> imageList = null;
                        int mergeResult = MergeSheetToPdf.MergeSheet(c.ImposeSurface, mergeOutPDfName, out isBookletTrim, out imageList);
                        if (mergeResult != 0) {
                            param.cb.ReportMsg(Resource.GeneratePDFFail, MessageType.Error);
                            return 1;
                        }
                        // The database is written after every successful merge; the JDF and impose
                        // template only when the merge is not a booklet trim and IsWriteJdf is
                        // set.
                        RunAfterImpose.WriteToDatabase(mergeOutPDfName, oper.NodeRowID, (int)oper.JobID, isBookletTrim, c.ImposeSurface, imageList);


                        if (!isBookletTrim && p.IsWriteJdf) {                          
                            string jdfPath = reportprg.JDFile;
                            ModifyJDF.WriteToJDF(jdfPath, mergeOutPDfName, c.ImposeSurface, isBookletTrim, false, imageList);
                            RunAfterImpose.WriteImposeTemplate(mergeOutPDfName, jdfPath, imageList);
                        }
                        return mergeResult;
                    } else {
                        return 0;
                    }
                }
            } catch (Exception e) {
                param.cb.ReportMsg(e.Message, MessageType.Error);
                return 1;
                
            }
        }

        /// <summary>
        /// The controller here has no render engine and uses p.Templates[0] as PrePSTemplate; page
        /// IDs, surface names and mark paths match the normal path. No SavePreview hook is set, so
        /// previews are rendered from the merged PDF after the JDF is written.
        /// </summary>
        private int StartRunPrePS(IDocAdapter2 doc,ImpoParam p, SimpleProcItem param,List<int> pages, string markPath, OperItem oper, OperItem reportprg, int nodeid, string firstFileName) {
            int inx = 0;
            var c = new LayoutController {
                PageIDs = pages,
                JobID = (int)oper.JobID,
                NodeID = nodeid,
                //页序需求先兼容普通拼版模式方便对数,
                GenSurfaceName = argv => {
                    return GenSurfaceName(oper, p, pages, argv.SignatureInx, argv.SheetInx, argv.isBack, argv.style, firstFileName, argv.sheetName);
                },
                MarkPath = s => {
                    s = string.Format("{0:x}_{1}_{2}", oper.ProcID, oper.NodeID, s);
                    return Path.Combine(markPath, s);
                },
                IsPrePS = p.IsPrePS,
                SurfaceGen = id => {
                    // Hands surfaces on by an increasing index, like SurfaceGen in Process.
                    doc.Ready(inx++, new DocItemValue() { ItemData = id });
                },
                PrePSTemplate = p.Templates[0],
            };
            c.Run();
            if (c.isAborted) {
                param.cb.ReportMsg(Resource.Abort, MessageType.Error);
                return 1;
            } else if (c.isError) {
                return 1;
            } else {
                if (p.IsMergePdf) {
                    string mergeOutPDfName = Path.Combine(markPath, string.Format("{0}_Surface.pdf", GenPdfName(oper, p,     firstFileName).DisplayName));
                    bool isBookletTrim = false;
                    List<string> imageList = null;
                    int mergeResult = MergeSheetToPdf.MergeSheet(c.ImposeSurface, mergeOutPDfName, out isBookletTrim, out imageList);
                    if (mergeResult != 0) {
                        param.cb.ReportMsg(Resource.GeneratePDFFail, MessageType.Error);
                        return 1;
                    }
                    RunAfterImpose.WriteToDatabase(mergeOutPDfName, oper.NodeRowID, (int)oper.JobID, isBookletTrim, c.ImposeSurface, imageList);


                    if (!isBookletTrim && p.IsWriteJdf) {

                        string jdfPath = reportprg.JDFile;
                        ModifyJDF.WriteToJDF(jdfPath, mergeOutPDfName, c.ImposeSurface, isBookletTrim, false, null);
                        RunAfterImpose.WriteImposeTemplate(mergeOutPDfName, jdfPath, imageList);
                        // One preview file name per surface in ImposeSurface order, using the same
                        // pattern as SavePreview in Process; a false result is reported as a
                        // preview failure.
                        GenPreview gen = new GenPreview();
                        bool SucHandle = gen.ConvertPdf2Image(mergeOutPDfName, markPath,
                            c.ImposeSurface.Select(s => {
                                var info = s.CopyInfo();
                                string comd = "{0}_Signature{1}_Sheet{2}_{3}_Pre.jpg";
                                string fileName = string.Format(comd, oper.NodeID, info.SigNo, info.SheetNo, info.IsBack ? "Back" : "Front");
                                return fileName;
                            }).ToList(), 1);

                        if (!SucHandle) {
                            param.cb.ReportMsg(Resource.GeneratePreviewFail, MessageType.Error);
                            return 1;
                        }

                    }
                    return mergeResult;
                } else {
                    return 0;
                }
            }
        }

        /// <summary>
        /// 生成PDF文件名
        /// </summary>
        /// <param name="oper"></param>
        /// <param name="p"></param>
        /// <param name="firstFileName"></param>
        /// <returns></returns>
        private LayoutController.SurfaceName GenPdfName(OperItem oper, ImpoParam p, string firstFileName) {
            // Builds the merged PDF's name from the same NameFormat as surface names, but drops
            // the signature, sheet and side tokens along with their leading underscore. Example:
            // the default format with NodeID 12 loses each part in turn and becomes 12, giving
            // 12_Surface.pdf.
            string jobName = oper.Root.GetAttribute("JobID");
            string formatStr = p.NameFormat;
            if (string.IsNullOrEmpty(formatStr)) {
                formatStr = "<NodeID>_Sig<SigNo>_Sheet<SheetNo>_<SideName>";
            }
            // Localized signature and sheet words become Signature and Sheet first, so the
            // removals below also catch formats written with them.
            formatStr = formatStr.Replace("书帖", "Signature").Replace("印张", "Sheet");
            formatStr = formatStr.Replace("Pliego", "Signature").Replace("Hoja", "Sheet");
            formatStr = formatStr.Replace("<NodeID>", oper.NodeID.ToString());
            formatStr = formatStr.Replace("_Sig<SigNo>", string.Empty);
            //兼容没有下划线的情况，导致拼版失败
            formatStr = formatStr.Replace("_Signature<SigNo>", string.Empty);
            formatStr = formatStr.Replace("_Sheet<SheetNo>", string.Empty);
            formatStr = formatStr.Replace("_<SideName>", string.Empty);
            formatStr = formatStr.Replace("_<SideNo>", string.Empty);
            formatStr = formatStr.Replace("<JobName>", jobName);
            // SheetName is dropped, and JobName is filled with the root JobID attribute.
            formatStr = formatStr.Replace("<SheetName>",string.Empty);
            // <FileName> becomes the first non-blank page's source file name found in Process.
            if (formatStr.Contains("<FileName>")) {
                formatStr = formatStr.Replace("<FileName>",firstFileName);
            }
            //去除最前面的下划线
            while (formatStr.StartsWith("_")) {
                // Example: a format starting with a removed token, such as <SheetName>_<NodeID>,
                // gives _12 and ends as 12.
                formatStr = formatStr.Substring(1);
            }
            return new LayoutController.SurfaceName() { NodeID = oper.NodeID, NodeRowID = oper.NodeRowID, DisplayName = formatStr };
        }


        /// <summary>
        /// Fills NameFormat for one surface. With the default format, node 12, signature 1, sheet
        /// 2, and the back side of a sheet whose work style is not one of the three listed, the
        /// result is 12_Sig1_Sheet2_ followed by Resource.Side_Back.
        /// </summary>
        private LayoutController.SurfaceName GenSurfaceName(OperItem oper,ImpoParam p,List<int> pages, int sigNo, int sheetNo, bool isBack, WorkStyle workStyle, string firstFileName, string sheetName) {
         
            string jobName = oper.Root.GetAttribute("JobID");
            string sideName = isBack ? Resource.Side_Back : Resource.Side_Front;
            // Single-sided, work-and-turn and work-and-tumble sheets replace the front/back name
            // with their work style name; other styles keep it.
            switch (workStyle) {
                case WorkStyle.SingleSided:
                    sideName = Resource.SINGLE_SIDED;
                    break;
                case WorkStyle.WorkAndTurn:
                    sideName = Resource.WORK_AND_TURN;
                    break;
                case WorkStyle.WorkAndTumble:
                    sideName = Resource.WORK_AND_TUMBLE;
                    break;
                default:
                    break;
            }
            
            

            string formatStr = p.NameFormat;
            if (string.IsNullOrEmpty(formatStr)) {
                formatStr = "<NodeID>_Sig<SigNo>_Sheet<SheetNo>_<SideName>";
            }
            formatStr = formatStr.Replace("<NodeID>", oper.NodeID.ToString());
            formatStr = formatStr.Replace("<SigNo>", sigNo.ToString());
            formatStr = formatStr.Replace("<SheetNo>", sheetNo.ToString());
            formatStr = formatStr.Replace("<SideName>", sideName);
            // <SideNo> is 0 for the front and 1 for the back.
            formatStr = formatStr.Replace("<SideNo>", Convert.ToInt32(isBack).ToString());
            formatStr = formatStr.Replace("<JobName>", jobName);
            formatStr = formatStr.Replace("<SheetName>", sheetName);
            if (formatStr.Contains("<FileName>")) {
                formatStr = formatStr.Replace("<FileName>", firstFileName);
            }
            //去除最前面的下划线
            while (formatStr.StartsWith("_")) {
                formatStr = formatStr.Substring(1);
            }
            return new LayoutController.SurfaceName() { NodeID = oper.NodeID,NodeRowID = oper.NodeRowID, DisplayName = formatStr };
        }

        /// <summary>
        /// Inside one repeatable-read transaction, follows the source stamp chain from the page to
        /// the resource it first came from. It returns that resource's name with each \n1 sequence
        /// removed and without its extension, e.g. report.pdf gives report.
        /// </summary>
        private string GetFristFileName(int fistPageId) {
            string res = "";
            DBExtension.AutoSubmit(DBTrans.RepeatableRead(), (ctx) => {
                int tpageId = fistPageId;
                while (true) {
                    

                    var sourceIdQuery = ctx.ResourceSrcStamp(tpageId);
                    int sourceId = sourceIdQuery.FirstOrDefault().Source;
                    // A source of 0 ends the chain, leaving tpageId at the original resource.
                    if (sourceId==0 ) {
                        break;
                    }
                    tpageId = sourceIdQuery.FirstOrDefault().Source;
                }


                res = ctx.ResourceFromID(tpageId).Name.Replace("\n1", "");
                
            });
            string nameWithoutExt = Path.GetFileNameWithoutExtension(res);
            return nameWithoutExt;
        }


        /// <summary>
        /// 检查混合拼版、自定义定版标记是否丢失、标记混用、页面基础混用
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        private bool CheckMix(ImpoParam p, SimpleProcItem param) {
            // Checks run in a fixed order and stop at the first problem: page separation mix,
            // missing custom marks, custom flag mix, then page versus mark mismatch.
            // isCustomMarkLost runs before the two checks that index CustomMarkPool directly, so
            // by then each collected name is a key of the pool.
            string lostname = "";
            if (isPageMixed(p.PageSeparation)) {
                param.cb.ReportMsg(Resource.Mix_Impo, MessageType.Error);
                return true;
            }
            if (isCustomMarkLost(p.CustomMarkPool, ref lostname)) {

                param.cb.ReportMsg(string.Format(Resource.Mark_Lost,lostname), MessageType.Error);
                return true;
            }
            if (isCustomMarkMixed(p.CustomMarkPool)) {
                param.cb.ReportMsg(Resource.Mix_Mark, MessageType.Error);
                return true;
            
            }
            if (isPageCustomMixed(p.PageSeparation, p.CustomMarkPool)) {
                param.cb.ReportMsg(Resource.Mix_Mark, MessageType.Error);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds each collected mark's path under the server's marks share, upper-cased, and
        /// returns true for the first one not among the pool's keys, putting that path in lostname.
        /// The key comparison is case-sensitive, so pool keys only match when stored upper-cased.
        /// </summary>
        private bool isCustomMarkLost(Dictionary<string, bool> spec,ref string lostname) { 
            List<string> markNames=spec.Keys.ToList();
            
            
            foreach (var name in CustomMarkNames) {
                string p = @"\\" + ServerName() + @"\Elecroc\Marks\" + name;
                p = p.ToUpper();
                if (!markNames.Contains(p)) {
                    lostname = p;
                    return true;
                }
            }

            return false;
        }
        private bool ContainMark(List<string> markNames, string mark) {
            foreach (var item in markNames) {
                if (item.EndsWith(mark)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only when the list holds both true and false; an empty or uniform list passes.
        /// </summary>
        private bool isPageMixed(List<bool> spec) {
            if (spec.Contains(true) && spec.Contains(false)) {
                return true;
            } else  {
                return false;
            }
        }

        /// <summary>
        /// True when the collected custom marks include both flagged and unflagged entries in the
        /// pool; with no custom marks it is false.
        /// </summary>
        private bool isCustomMarkMixed(Dictionary<string, bool> spec) {
            bool custom = false;
            bool nocustom = false;
            foreach (var name in CustomMarkNames) {
                string p = @"\\" + ServerName() + @"\Elecroc\Marks\" + name;
                p = p.ToUpper();
                if (spec[p]) {
                    custom = true;
                } else {
                    nocustom = true;
                }
            }
            if (custom) {
                if (nocustom) {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Compares only the first page separation flag with the pool flag of the first collected
        /// custom mark, and differing values count as mixed; with no flags or no custom marks
        /// nothing is compared.
        /// </summary>
        private bool isPageCustomMixed(List<bool> spec,Dictionary<string,bool> markspec) {

            if (spec.Count > 0 && CustomMarkNames.Count > 0) {
                string p = @"\\" + ServerName() + @"\Elecroc\Marks\" + CustomMarkNames[0];
                p = p.ToUpper();
                if (spec[0]) {

                    if (markspec[p] == false) {
                    
                        return true;
                    }
                    return false;
                } else {

                    if (markspec[p] == true) {
                    
                        return true;
                    }
                    return false;
                }
            }
            return false;
            
        }

        /// <summary>
        /// ToList runs each load at once, so an IOException from Liked surfaces inside the try
        /// around this call in Process; each path gets a freshly created template.
        /// </summary>
        private List<ITemplate> LoadTemplates(string[] tpl, SimpleProcItem param) {
            return (from s in tpl
                    let t = LayoutController.CreateTpl()
                   
                    select Liked(t, s, param)).ToList();
        }

        /// <summary>
        /// Announces the template path, then loads it into t; a failed load is reported and turned
        /// into an IOException.
        /// </summary>
        private ITemplate Liked(ITemplate t, string s, SimpleProcItem param)  {
            param.cb.ReportMsg(Resource.TemplateName + s, MessageType.Info);
            if (t.Load(s)) {
                return t;
            } else {
                param.cb.ReportMsg(string.Format(Resource.Load_Fail, s.ToString()), MessageType.Error);
                throw new IOException();
            }
        }

        /// <summary>
        /// Reads the Server value from the product's key under HKEY_LOCAL_MACHINE, defaulting to an
        /// empty string; a missing key throws, and the key is closed in finally either way. The
        /// mark checks call this once per mark, so each call opens the registry again.
        /// </summary>
        private string ServerName() {
            RegistryKey machine = Registry.LocalMachine;
            RegistryKey productKeys = machine.OpenSubKey("SOFTWARE\\Beldevo\\Elecroc");
            if (productKeys == null) {
                throw new Exception("Unexpected !");
            }
            try {
                string serverName = (string)productKeys.GetValue("Server", string.Empty);
                if (serverName == null) {
                    throw new Exception("Unexpected !");
                }
                return serverName;
            }finally {

                productKeys.Close();
            }
        
        }
    }
}
