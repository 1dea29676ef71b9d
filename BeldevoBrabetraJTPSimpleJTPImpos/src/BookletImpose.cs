/*
 * Imposes a booklet job from a JDF file. Run reads the parameters, prepares a per-job copy of a
 * booklet template and builds an ImpoParam, then hands off to Process. Process loads the templates
 * and collects custom mark names with a visitor. It pads and reorders the page-ID list so that it
 * fills whole template passes, with cover handling for saddle stitch, and picks creep and feeder
 * objects for the binding method. A LayoutController then writes marks, previews and surfaces
 * under the job's Surfaces folder; on success the surfaces are merged into one PDF, written back
 * to the JDF, and deleted as database resources. Initial registers the resolvers, COM host, PDF
 * opener and database context in ExtPoint.Services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Beldevo.Collections;
using Beldevo.Workflow.Resource;
using Beldevo.Brabetra.Impo;
using Beldevo.Brabetra.Process.Impo;
using System.IO;
using Beldevo.Brabetra.Impo.Render;
using Beldevo.Brabetra.Services;
using Beldevo.Brabetra.Stock;
using Beldevo.Brabetra.JTP.SimpleJTP.Impose.JDF;
namespace Beldevo.Brabetra.JTP.SimpleJTP.Impose
{
    public class BookletImpose
    {
        /// <summary>
        /// Filled by Process with the custom mark names found in every loaded template, then passed
        /// to CheckBeforeRun.CheckMix; nothing in this class clears it, so names from earlier
        /// Process calls on the same instance stay in it.
        /// </summary>
        List<string> CustomMarkNames = new List<string>();

        /// <summary>
        /// Walks one template with a fresh CommentResolver, which writes the comment into color
        /// marks as it goes, and returns the custom mark names it met in visiting order.
        /// </summary>
        private static List<string> ResolveComment(ITemplate tpl, string comment)
        {
            CommentResolver cr = new CommentResolver();
            cr.Comment = comment;
            tpl.Visit(cr);
            return cr.CustomMarkNames;
        }

        /// <summary>
        /// Visitor in which only the impose, sheet and mark visits do work; impose and sheet visits
        /// descend into their children, so marks at any depth below them are reached.
        /// </summary>
        private class CommentResolver : IVisitTpl
        {
            /// <summary>
            /// Text stored under ColorCommentName in the property bag of every Color and CheckColor
            /// mark visited; Run passes string.Empty, so those entries are set to an empty string.
            /// </summary>
            public string Comment { get; set; }
            public List<string> CustomMarkNames = new List<string>();

            [Obsolete]
            public void VisitCutLine(ICutLine cutLine)
            {
            }

            public void VisitGutterH(IGutter g)
            {
            }

            public void VisitGutterV(IGutter g)
            {
            }

            public void VisitImpose(IImpose impose)
            {
                // Hands this visitor back to the impose object so that its sheets, and through
                // them the marks, get visited.
                impose.Visit(this);
            }

            public void VisitMark(IPlaceObj mark)
            {
                // Mark types other than the three listed are ignored.
                switch (mark.TypeID)
                {
                    // Both color mark types receive the comment, replacing any value already
                    // stored under that property name.
                    case PlaceObjType.CheckColor:
                    case PlaceObjType.Color:
                        ((IPropAccess)mark).Bag[PropName.ColorCommentName] = Comment;
                        break;
                    // Names are appended as found, so a name used by several marks appears once
                    // per mark.
                    case PlaceObjType.CustomMark:
                        CustomMarkNames.Add(((IPropAccess)mark).Bag[PropName.CustomMarkName]);
                        break;
                }
            }

            public void VisitPage(IPlaceObj page)
            {
            }

            public void VisitSheet(ISheet sheet)
            {
                // Descends into the sheet's children; without this call no mark on the sheet would
                // be reached.
                sheet.VisitChild(this);
            }
        }

        /// <summary>
        /// Returns the result of Process, or 99 if Process or the template deletion throws;
        /// exceptions from JDF parsing, template copying or template generation happen before the
        /// try block and reach the caller. The paper size arguments replace the values parsed from
        /// the JDF.
        /// </summary>
        public int Run(string jdfPath, string jobPath, string templatePath,
            int jobID, int nodeID, int nodeRowID,
            float paperWidth, float paperHeight)
        {
            BookletImpoParam psp = ParseParam.Parse(jdfPath);
            psp.PaperWidth = paperWidth;
            psp.PaperHeight = paperHeight;

            // The working template always ends up at jobPath/imposetpl/TemplateBooklet.tplx,
            // whichever base template it is built from.
            string bookletTpl = Path.Combine(jobPath, "imposetpl");
            if (!Directory.Exists(bookletTpl))
            {
                Directory.CreateDirectory(bookletTpl);
            }
            bookletTpl = Path.Combine(bookletTpl, "TemplateBooklet.tplx");

            // Single stacking copies the single-sheet base template over the working file and
            // modifies that copy in place; otherwise Generate writes the working file from the
            // regular booklet base template.
            if (psp.IsStackingSingle)
            {
                File.Copy(Path.Combine(templatePath, "TemplateBookletSingle.tplx"), bookletTpl, true);
                GenerateBookletImpoTemplate genImpoTpl = new GenerateBookletImpoTemplate(Path.Combine(templatePath, "TemplateBookletSingle.tplx"));
                genImpoTpl.ModifySingleTemplate(bookletTpl, psp);
            }
            else
            {
                GenerateBookletImpoTemplate genImpoTpl = new GenerateBookletImpoTemplate(Path.Combine(templatePath, "TemplateBooklet.tplx"));
                genImpoTpl.Generate(bookletTpl, psp);
            }

            // One false entry per page ID, so no page is marked for separation.
            List<bool> separations = new List<bool>(
                psp.PageIDs.Select<int, bool>(
                    delegate(int e) { return false; }));   

            // Only the binding, creep values, line group count, zoom-to-fit flag and page IDs come
            // from the JDF; everything else is fixed here: no bleed, zero odd/even offsets, an
            // empty comment, an empty name format (so the default surface name pattern applies),
            // blank padding allowed, PDF merging and JDF writing on.
            ImpoParam p = new ImpoParam()
            {
                Binding = psp.GetBinding,
                BleedMax = EdgeOption.BleedNone,
                BleedVal = new float[4],
                CheckPageSize = false,
                CheckTolerance = 0,
                Comment = string.Empty,
                CustomMarkPool = new Dictionary<string, bool>(),
                DrawFold = false,
                EmbedFont = false,
                InnerCreep = psp.InnerCreep,
                LineGroupNum = psp.LineGroupNum,
                MoveEven = new float[2],
                MoveOdd = new float[2],
                NameFormat = string.Empty,
                NoBlankAdd = false,
                OuterCreep = psp.OuterCreep,
                PreviewResolution = 72,
                SignatureNum = 1,
                IsMergePdf = true,
                IsZoomToFit = psp.IsZoomToFit,
                PageIDs = psp.PageIDs,
                PageSeparation = separations,
                Templates = new string[] { bookletTpl },
                IsWriteJdf = true,
            };

            int result;
            try
            {
                // The working template is deleted only when Process returns normally; if Process
                // throws, the file stays in the imposetpl folder.
                result = Process(p, psp, jdfPath, jobPath, jobID, nodeID, nodeRowID);
                if (File.Exists(bookletTpl))
                {
                    File.Delete(bookletTpl);
                }
            }
            catch (Exception)
            {
                result = 99;
            }

            return result;
        }

        public bool Initial(string machineName)
        {
            try
            {
                // The resolver finder is registered first and then fetched back from the hub, so
                // the resolvers below are added to the registered instance.
                ExtPoint.Services.Register<Brabetra.Stock.IResResolverFinder>(new Brabetra.Stock.Resolver.FindResResolver());
                var resFinder = ExtPoint.Services.Find<Brabetra.Stock.IResResolverFinder>();
                var pageRes = new Brabetra.Stock.Resolver.PageResolver();
                // The plain, AI and EPS page types share one PageResolver instance; PDF pages and
                // surfaces each get their own resolver.
                resFinder.Register((int)T_ResType.PAGE, pageRes);
                resFinder.Register((int)T_ResType.PAGEAI, pageRes);
                resFinder.Register((int)T_ResType.PAGEEPS, pageRes);
                resFinder.Register((int)T_ResType.PAGEINPDF, new Brabetra.Stock.Resolver.PageInPDFResolver());
                resFinder.Register((int)T_ResType.SURFACE, new Brabetra.Stock.Resolver.SurfaceResolver());

                // If any registration throws, Initial returns false, and the services registered
                // before that point stay registered.
                ExtPoint.Services.Register<IResProvider<IResCOMHost>>(new Brabetra.Services.HostProvider());

                // The shared COM host and the database context are registered as factories taking
                // the hub, unlike the resolver, provider and PDF opener, which are registered as
                // ready-made instances.
                ExtPoint.Services.Register<Brabetra.ISharedComHost>(hub => new Brabetra.Services.SharedComHost());

                ExtPoint.Services.Register<Brabetra.IPDFOpen>(new JTP.Norm.PDFSecurity());

                // Each DBContext request copies the current context when one exists; otherwise it
                // builds a SQL Server connection string whose data source is machineName and whose
                // catalog is fixed.
                ExtPoint.Services.Register<Brabetra.DBContext>(
                    hub =>
                    {
                        var dbc = Brabetra.DBContext.Current;
                        if (dbc != null)
                        {
                            return new Brabetra.DBContext(dbc);
                        }
                        return new Brabetra.DBContext
                                (string.Format
                                ("Data Source={0};Initial Catalog=Brabetra;Persist Security Info=True;User ID=sc;Password=<password>",
                                    machineName));
                    });
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns an ErrorCode cast to int. The steps run in this order: load templates, find the
        /// first file name, resolve comments, pad and order the page IDs, check marks, configure
        /// creep and feeders, run the layout, then merge, write the JDF and clean up.
        /// </summary>
        private int Process(ImpoParam p, BookletImpoParam bookletParam, string jdfPath, string jobPath, int jobID, int nodeID, int nodeRowID)
        {
            // The error code is static, so it is reset here to keep an error left by an earlier
            // run from failing the checks below.
            CheckBeforeRun.ErrorCode = ErrorCode.NoError;

            var ren = new RenderEngine();
            // With the values Run supplies, both page offsets are zero and no bleed is applied.
            ren.Adjuster = new TPageAdj()
            {
                OddAdj = new System.Drawing.PointF(p.MoveOdd[0], p.MoveOdd[1]),
                EvenAdj = new System.Drawing.PointF(p.MoveEven[0], p.MoveEven[1]),
                BleedMax = p.BleedMax,
                BleedVal = p.BleedVal
            };

            List<ITemplate> tpls;

            try
            {
                // LoadTemplates throws IOException as soon as any template fails to load, and that
                // failure is reported as TemplateError.
                tpls = LoadTemplates(p.Templates);
            }
            catch (IOException)
            {
                return (int)ErrorCode.TemplateError;
            }

            List<int> pageids = p.PageIDs.ToList();

            string firstFileName = "";
            // Leading blank page IDs are skipped; if every ID is blank, the blank page resource
            // name is used, and an empty list leaves the name empty. The name is only used for the
            // <FileName> token in surface names.
            if (pageids.Count > 0)//通过第一页的sourcestamp查找首页的文件名
            {
                int i;
                for (i = 0; i < pageids.Count && pageids[i] == LayoutController.BlankPageID(); i++)
                {
                }
                if (i >= pageids.Count)
                {
                    firstFileName = Resource.BlankPageName;
                }
                else
                {
                    firstFileName = GetFristFileName(pageids[i]);
                }
            }

            foreach (var tpl in tpls)
            {
                var names = ResolveComment(tpl, p.Comment);
                foreach (var n in names)
                {
                    CustomMarkNames.Add(n);
                }
            }

            // Groups the page IDs by part name into lists that the unnamed-part branch below pads
            // in place.
            var pagePart = LayoutController.PartNamePageID(pageids);

            bool hasPart = false;
            int tplPageCount = 0;
            {
                // For each template this maps a part name to its highest page number; the code
                // adds one to get the number of pages a single pass of that template consumes.
                var maxNo = tpls.Select(o => o.MaxPageNo()).ToList();//名字与页数对应

                // A true result means the pages sit under the empty part name, that is, there are
                // no named parts; the same flag is later passed on as NoPartName.
                hasPart = CheckBeforeRun.CheckPartName(maxNo, pagePart);
                if (CheckBeforeRun.HasError)
                {
                    return (int)CheckBeforeRun.ErrorCode;
                }
                if (hasPart)
                {
                    // Moves the unnamed page list to the key "A1"; the single-part path below
                    // still works on pageids rather than on this entry.
                    var l = pagePart[string.Empty];
                    pagePart.Remove(string.Empty);
                    pagePart["A1"] = l;
                }

                //不跳名字则拼版像顺拼,按最大页值来拼
                var pagePartKv = pagePart.Select(item => new { PartName = item.Key, Count = item.Value.Count });
                int count = 0;

                int blankid = LayoutController.BlankPageID();
                if (hasPart)
                {
                    // For saddle stitch with a cover, the page count is checked first; a missing
                    // front cover or front cover 2 page is replaced by a blank inserted at index 0
                    // or 1, so when both are missing two blanks lead the list.
                    if (p.Binding == BindingMethod.SaddleStitch && bookletParam.IsCover)
                    {
                        if (!CheckBeforeRun.CheckPageNumWithCover(bookletParam, pageids.Count))
                        {
                            return (int)CheckBeforeRun.ErrorCode;
                        }
                        if (!bookletParam.FrontCover)
                        {
                            pageids.Insert(0, blankid);
                        }
                        if (!bookletParam.FrontCover2)
                        {
                            pageids.Insert(1, blankid);
                        }
                    }

                    //name相同的默认拼
                    for (int i = 0; count < pageids.Count; ++i)
                    {
                        count += maxNo[i % maxNo.Count].Select(item => item.Value).Max() + 1;
                        ++tplPageCount;
                    }

                    // count now holds the number of blanks still needed, 12 − 10 = 2 in the
                    // example; Run always passes NoBlankAdd as false, so blanks are appended.
                    count -= pageids.Count;//需要补空白数
                    if (count != 0)
                    {
                        if (p.NoBlankAdd)
                        {
                            return (int)ErrorCode.NotSameAndBlank;//不拼并且要自动补白
                        }
                        for (int i = 0; i < count; i++)
                        {
                            pageids.Add(blankid);
                        }
                    }
                    // If neither of the last two slots is blank and either back cover flag is off,
                    // four blanks and one more template pass are appended.
                    if (p.Binding == BindingMethod.SaddleStitch && bookletParam.IsCover)
                    {
                        if (pageids[pageids.Count - 1] != blankid && pageids[pageids.Count - 2] != blankid)
                        {
                            if (!bookletParam.BackCover || !bookletParam.BackCover3)
                            {
                                for (int i = 0; i < 4; ++i)
                                    pageids.Add(blankid);
                                ++tplPageCount;
                            }
                        }
                        // When the list ends with exactly one blank and both back cover flags are
                        // off, the same four blanks and extra pass are added.
                        if (pageids[pageids.Count - 1] == blankid && pageids[pageids.Count - 2] != blankid
                            && !bookletParam.BackCover && !bookletParam.BackCover3)
                        {
                            for (int i = 0; i < 4; ++i)
                                pageids.Add(blankid);
                            ++tplPageCount;
                        }
                        // Moves the last non-blank page into the final slot and leaves a blank
                        // where it was. Example: [.., 7, 8, B, B] puts 8 last, giving [.., 7, B,
                        // B, 8].
                        if (bookletParam.BackCover)
                        {
                            int index = pageids.FindLastIndex(o => o != blankid);
                            if (index != pageids.Count - 1)
                            {
                                pageids[pageids.Count - 1] = pageids[index];
                                pageids[index] = blankid;
                            }
                        }
                        // With BackCover3 set, the last non-blank page goes to the second-to-last
                        // slot; when BackCover also moved a page to the end, the search starts
                        // just before that page, so the page preceding it is the one moved.
                        if (bookletParam.BackCover3)
                        {
                            int index = pageids.FindLastIndex(o => o != blankid);
                            if (index != -1 && index != 0)
                            {
                                if (!bookletParam.BackCover)
                                {
                                    if (index != pageids.Count - 2)
                                    {
                                        pageids[pageids.Count - 2] = pageids[index];
                                        pageids[index] = blankid;
                                    }
                                }
                                else
                                {
                                    // This FindLastIndex overload searches backward from index −
                                    // 1, which skips the page already placed in the last slot.
                                    index = pageids.FindLastIndex(index - 1, o => o != blankid);
                                    if (index != -1 && index != pageids.Count - 2)
                                    {
                                        pageids[pageids.Count - 2] = pageids[index];
                                        pageids[index] = blankid;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    //name为空,不同页数按拼大的那个拼,浪费
                    bool isAdd = false;
                    // First pass over the parts: counts how many template passes each part needs,
                    // cycling templates as above, and keeps the largest count so that every part
                    // is laid out over the same number of passes. Example: at 4 pages per pass, a
                    // 6-page part needs 2 passes and a 3-page part needs 1, so tplPageCount is 2.
                    foreach (var item in pagePartKv)
                    {
                        int c = 0;
                        int t = 0;
                        int j = 0;

                        while (c < item.Count)
                        {
                            c += maxNo[j % maxNo.Count][item.PartName] + 1;
                            ++t;
                            ++j;
                        }
                        tplPageCount = Math.Max(tplPageCount, t);
                    }
                    // Second pass: pads each part with blanks until it fills tplPageCount passes.
                    // Example with 4 pages per pass and 2 passes: a 3-page part gets 1 blank at c
                    // = 4 and 8 − 3 − 1 = 4 more at c = 8, ending with 8 pages. The loop stops
                    // once t passes tplPageCount.
                    foreach (var item in pagePartKv)
                    {
                        int c = 0;
                        int t = 0;
                        int addBlank = 0;
                        int all = 0;
                        int j = 0;

                        while (true)
                        {
                            int n = maxNo[j % maxNo.Count][item.PartName] + 1;
                            c += n;
                            ++t;
                            // The comparison is strict, so a pass that ends exactly on the part's
                            // page count adds no blanks; the next pass then pads the whole pass.
                            if (c > item.Count)//已超过
                            {
                                if (t > tplPageCount)//大于最大拼版数,则继续
                                {
                                    break;
                                }

                                //不超过,补空白页
                                isAdd = true;
                                addBlank = c - item.Count - all;
                                all += addBlank;
                                for (int i = 0; i < addBlank; i++)
                                {
                                    pagePart[item.PartName].Add(blankid);
                                }
                            }
                            j++;
                        }
                    }
                    // Padding any part is reported as an error only when blank padding is
                    // disallowed; Run never disallows it.
                    if (isAdd && p.NoBlankAdd)
                    {
                        return (int)ErrorCode.NotSameAndBlank;//不同的名字不拼,页数不一样,自动补空白page不能打印
                    }
                }
            }

            // A true result from CheckMix signals an error, whose code CheckBeforeRun holds.
            if (CheckBeforeRun.CheckMix(p, CustomMarkNames))
            {
                return (int)CheckBeforeRun.ErrorCode;
            }

            ren.NoPartName = hasPart;

            // Left stitch uses the perfect-bind creep and feeder, and every other binding uses
            // saddle creep. With no named parts, one creeper and feeder cover the whole padded
            // page list; otherwise each part gets its own pair, keyed by part name and sized by
            // that part's padded page count.
            if (p.Binding == BindingMethod.LeftStitch)
            {
                if (hasPart)
                {
                    ren.Creeper = new CreepPerfect
                    {
                        cx = p.InnerCreep[0],
                        cy = p.InnerCreep[1],
                        csx = p.OuterCreep[0],
                        csy = p.OuterCreep[1]
                    };
                    ren.Feeder = new FeederPerfectBind
                    {
                        TotalPages = pageids.Count
                    };
                }
                else
                {
                    ren.PartCreeper = new Dictionary<string, IPageCreep>();
                    ren.PartFeeder = new Dictionary<string, IPageFeed>();

                    foreach (var item in pagePart)
                    {
                        ren.PartCreeper.Add(item.Key, new CreepPerfect
                        {
                            cx = p.InnerCreep[0],
                            cy = p.InnerCreep[1],
                            csx = p.OuterCreep[0],
                            csy = p.OuterCreep[1]
                        });
                        ren.PartFeeder.Add(item.Key, new FeederPerfectBind
                        {
                            TotalPages = item.Value.Count
                        });
                    }
                }
            }
            else
            {
                if (hasPart)
                {
                    // The saddle creep is initialised over the full padded page range, so the
                    // creep values are spread across every page, blanks included.
                    ren.Creeper = new CreepSaddle
                    {
                        cx = p.InnerCreep[0],
                        cy = p.InnerCreep[1],
                        csx = p.OuterCreep[0],
                        csy = p.OuterCreep[1]
                    };
                    ((CreepSaddle)ren.Creeper).Init(0, pageids.Count);
                    // A binding that matches none of the listed saddle variants leaves the Feeder
                    // unset.
                    if (p.Binding == BindingMethod.SaddleStitch)
                    {
                        ren.Feeder = new FeederSaddleStitch
                        {
                            TotalPages = pageids.Count
                        };
                    }
                    else if (p.Binding == BindingMethod.LineSaddleStitch)
                    {
                        ren.Feeder = new FeederLineSaddleStitch()
                        {
                            TotalPages = pageids.Count
                        };
                        ((FeederLineSaddleStitch)ren.Feeder).SetGroupCount(p.LineGroupNum);

                    }
                    else if (p.Binding == BindingMethod.StackStich)
                    {
                        ren.Feeder = new FeederOffsetStitch()
                        {
                            TotalPages = pageids.Count
                        };
                        // The offset-stitch feeder also takes settings that CheckBeforeRun derives
                        // from the loaded templates.
                        CheckBeforeRun.FeederSetDBT(tpls, ren.Feeder);
                    }
                    else if (p.Binding == BindingMethod.InflexedStitch)
                    {
                        ren.Feeder = new FeederSaddleInStitch()
                        {
                            TotalPages = pageids.Count
                        };
                    }
                    else if (p.Binding == BindingMethod.StackAndSaddleStich)
                    {
                        ren.Feeder = new FeederStackInSaddle()
                        {
                            TotalPages = pageids.Count
                        };
                    }
                }
                else
                {
                    // Same choice of feeder per binding as above, made once per part.
                    ren.PartCreeper = new Dictionary<string, IPageCreep>();
                    ren.PartFeeder = new Dictionary<string, IPageFeed>();

                    foreach (var item in pagePart)
                    {
                        ren.PartCreeper.Add(item.Key, new CreepSaddle
                        {
                            cx = p.InnerCreep[0],
                            cy = p.InnerCreep[1],
                            csx = p.OuterCreep[0],
                            csy = p.OuterCreep[1]
                        });
                        ((CreepSaddle)ren.PartCreeper[item.Key]).Init(0, item.Value.Count);
                        if (p.Binding == BindingMethod.SaddleStitch)
                        {
                            ren.PartFeeder.Add(item.Key, new FeederSaddleStitch
                            {
                                TotalPages = item.Value.Count
                            });
                        }
                        else if (p.Binding == BindingMethod.LineSaddleStitch)
                        {
                            ren.PartFeeder.Add(item.Key, new FeederLineSaddleStitch()
                            {
                                TotalPages = item.Value.Count
                            });
                            ((FeederLineSaddleStitch)ren.PartFeeder[item.Key]).SetGroupCount(p.LineGroupNum);
                        }
                        else if (p.Binding == BindingMethod.StackStich)
                        {
                            ren.PartFeeder.Add(item.Key, new FeederOffsetStitch()
                            {
                                TotalPages = item.Value.Count
                            });
                            CheckBeforeRun.FeederSetDBT(tpls, ren.PartFeeder[item.Key]);
                        }
                        else if (p.Binding == BindingMethod.InflexedStitch)
                        {
                            ren.PartFeeder.Add(item.Key, new FeederSaddleInStitch()
                            {
                                TotalPages = item.Value.Count
                            });
                        }
                        else if (p.Binding == BindingMethod.StackAndSaddleStich)
                        {
                            ren.PartFeeder.Add(item.Key, new FeederStackInSaddle()
                            {
                                TotalPages = item.Value.Count
                            });
                        }
                    }
                }
            }

            // Marks, previews and the merged PDF all go into jobPath/Surfaces, each file name
            // starting with nodeID.
            string markPath = Path.Combine(jobPath, "Surfaces");
            if (!Directory.Exists(markPath))
            {
                Directory.CreateDirectory(markPath);
            }

            // res is never changed, so the size-mismatch callback returns true for every mismatch
            // it is given.
            var res = true;

            // TemplateCount receives the number of template passes computed above, and PageIDs the
            // padded and reordered list.
            var layout = new LayoutController
            {
                Engine = ren,

                isDrawFold = p.DrawFold,

                Templates = tpls,
                TemplateCount = tplPageCount,//不拼最大页数
                PageIDs = pageids,

                JobID = jobID,
                PreviewResolution = p.PreviewResolution,
                SignatureInx = p.SignatureNum,
                NodeID = nodeRowID,
                isEmbedFont = p.EmbedFont,

                PartNamePageIDs = pagePart,
                NoPartName = hasPart,
                IsZoomToFit = p.IsZoomToFit,
                IsBooklet = true,

                //把Marks和Surface生成放到拼版动作中执行
                MarkPath = s => { s = string.Format("{0}_{1}", nodeID, s); return Path.Combine(markPath, s); },
                SavePreview = (img, sigNo, sheetNo, isBack) =>
                {
                    // Example: node 12, signature 1, sheet 2, back side gives
                    // 12_Signature1_Sheet2_Back_Pre.jpg in the Surfaces folder.
                    string preStr = "{0}_Signature{1}_Sheet{2}_{3}_Pre.jpg";
                    string preName = string.Format(preStr, nodeID, sigNo, sheetNo, isBack ? "Back" : "Front");
                    preName = Path.Combine(markPath, preName);
                    img.Save(preName, System.Drawing.Imaging.ImageFormat.Png);
                },
                GenSurfaceName = argv =>
                {
                    // The side name starts as front or back, and the single-sided, work-and-turn
                    // and work-and-tumble styles replace it with their own resource text.
                    string sideName = argv.isBack ? Resource.Side_Back : Resource.Side_Front;
                    switch (argv.style)
                    {
                        case WorkStyle.SingleSide:
                            sideName = Resource.SINGLE_SIDED;
                            break;

                        case WorkStyle.WorkAndTurn:
                            sideName = Resource.WORK_AND_TURN;
                            break;

                        case WorkStyle.WorkAndTumble:
                            sideName = Resource.WORK_AND_TUMBLE;
                            break;
                    }

                    // Tokens are replaced literally and in order; <SideNo> becomes 0 for front and
                    // 1 for back, and <FileName> becomes the first page's file name found earlier.
                    string format = p.NameFormat;
                    if (string.IsNullOrEmpty(format))
                    {
                        format = "<NodeID>_Sig<SigNo>_Sheet<SheetNo>_<SheetName>_<SideName>";
                    }
                    format = format.Replace("<NodeID>", nodeID.ToString());
                    format = format.Replace("<SigNo>", argv.SignatureInx.ToString());
                    format = format.Replace("<SheetNo>", argv.SheetInx.ToString());
                    format = format.Replace("<SheetName>", argv.sheetName);
                    format = format.Replace("<SideName>", sideName);
                    format = format.Replace("<SideNo>", Convert.ToInt32(argv.isBack).ToString());
                    format = format.Replace("<FileName>", firstFileName);

                    // Strips leading underscores, for example when a format that starts with
                    // <FileName> meets an empty first file name.
                    while (format.StartsWith("_"))
                    {
                        format = format.Substring(1);
                    }

                    return new LayoutController.SurfaceName
                    {
                        NodeID = nodeID,
                        NodeRowID = nodeRowID,
                        DisplayName = format
                    };
                },

                SurfaceGen = kc =>
                {
                },
                ReportProgress = val =>
                {
                },

                ReportSizeNotMatch = (filename, pageNo, widthgap, heightgap) =>
                {
                    return res;
                }
            };
            int result;

            try
            {
                // isAborted is checked before isError, so a run that is both aborted and in error
                // reports Aborted.
                layout.Run();
                if (layout.isAborted)
                {
                    result = (int)ErrorCode.Aborted;
                }
                else if (layout.isError)
                {
                    result = (int)ErrorCode.Anyways;
                }
                else
                {
                    if (p.IsMergePdf)
                    {
                        var surfacePdf = Path.Combine(markPath, string.Format("{0}_Surface.pdf", nodeID.ToString()));
                        bool different;
                        List<string> prefixes;
                        // A merge status of 0 counts as success; the different flag and the
                        // prefixes it returns feed the JDF and template writes below.
                        var mergestat = MergeSheetToPdf.MergeSheet(layout.ImposeSurface, surfacePdf, out different, out prefixes);
                        // JDF output happens only after a successful merge: the surfaces are
                        // written first, then the template information, and finally the new JDF is
                        // generated from that file.
                        if (mergestat == 0 && p.IsWriteJdf)
                        {
                            ModifyJDF.WriteToJDF(jdfPath, surfacePdf, layout.ImposeSurface, different, true);
                            RunAfterImpose.WriteImposeTemplate(surfacePdf, jdfPath, prefixes);

                            // 生成新的JDF文件
                            ModifyJDF.GenerateLastJDF(jdfPath);
                        }
                        // The surface resources are deleted from the database in an auto-committed
                        // transaction whether or not the merge succeeded; only the returned code
                        // reflects the merge result.
                        DBTrans trans = DBTrans.Snapshot();
                        trans.AutoCommit
                        (
                            db =>
                            {
                                foreach (Brabetra.Stock.Surface s in layout.ImposeSurface)
                                {
                                    db.DeleteResource(s.ID);
                                }
                            }
                        );
                        if (mergestat != 0)
                        {
                            result = (int)ErrorCode.AnyPDFing;
                        }
                        else
                        {
                            result = (int)ErrorCode.NoError;
                        }
                    }
                    else
                    {
                        result = (int)ErrorCode.NoError;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception during layout, merging, JDF writing or resource deletion is
                // reported as Anyways.
                result = (int)ErrorCode.Anyways;
            }

            return result;
        }

        /// <summary>
        /// Inside a repeatable-read transaction, follows the source stamps from the given page back
        /// to a stamp whose Source is 0, then takes that resource's name, removes the "\n1"
        /// sequence and drops the extension. Example: page 50 stamped from 40, and 40 stamped from
        /// 30 whose stamp source is 0, yields resource 30's name.
        /// </summary>
        string GetFristFileName(int fistPageId)
        {
            string res = "";
            Brabetra.DBExtension.AutoSubmit
            (
                            Brabetra.DBTrans.RepeatableRead(),
                            ctx =>
                            {
                                int prevSrcId = fistPageId;
                                while (true)
                                {
                                    var srcStamps = ctx.ResourceSrcStamp(prevSrcId);
                                    int temp = srcStamps.FirstOrDefault().Source;
                                    if (temp == 0)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        prevSrcId = srcStamps.FirstOrDefault().Source;
                                    }
                                }

                                res = ctx.ResourceFromID(prevSrcId).Name.Replace("\n1", "");
                            }
            );
            return Path.GetFileNameWithoutExtension(res);
        }

        /// <summary>
        /// Creates one template object per path, in the same order; a path that fails to load
        /// throws IOException, so no partial list is returned.
        /// </summary>
        List<ITemplate> LoadTemplates(string[] tpl)
        {
            return tpl.Select(
                s =>
                {
                    var t = LayoutController.CreateTpl();
                    if (t.Load(s))
                    {
                        return t;
                    }
                    else
                    {
                        throw new IOException();
                    }
                }).ToList();
        }
    }
}
