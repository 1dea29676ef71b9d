/*
 * Plugin that, when the process host starts, chains a RIP filter that attaches a participant to
 * each divided work item. The participant renames each raw plate bitmap to the name given by
 * IDotFilePolicy and fires BmpRenameArgs. A TiffBuilder wrapped around the page dot events creates
 * a TiffPage per page and adds each renamed plate to it. When a page ends, the dot run completes,
 * or the RIP finishes or breaks, the page gets the face name and is published as TiffPageReadyArgs
 * if it holds any plate.
 */
using System;
using System.Linq;
using Beldevo.Workflow.Process;
using Beldevo.Workflow.Process.RIP;
using Beldevo.RIP;
using Beldevo.Workflow.Document;
using Beldevo.Brabetra.JTP.Screen.JDF;
using System.IO;
using Beldevo.Workflow.Process.RIP.Ticket;

namespace Beldevo.Brabetra.JTP.Screen.Plugin
{
    [Serializable]
    public class PIBuildTIF : IPlugin, IPluginInit
    {
        #region IPluginInit Members

        public void Initiate(IProcessHost host)
        {
            // The filter is chained on each Starting event, not during Initiate itself.
            host.Starting += (o, a) =>
            {
                FilterChain.Chain(host.Filters(), new Filter());
            };
        }

        public void Shutdown(IProcessHost host)
        {
            
        }

        #endregion

        public void Install(IPlugSite site)
        {
            site.RegisterActSink(this);
        }

        public void Uninstall(IPlugSite site)
        {
        }

        private class TiffBuilder : PageDotEventsWrap
        {
            private TiffPage _tiff;
            private ContextDict _ctx;
            private bool _renameConnected;
            public TiffBuilder(IPageDotEvents next,ContextDict ctx):base(next)
            {
                _ctx = ctx;
            }

            /// <summary>
            /// TiffCreated and TiffReady are called without null checks, so both must be set before
            /// the first page arrives.
            /// </summary>
            public Action<TiffPage> TiffCreated { private get; set; }

            public Action<TiffPage> TiffReady { private get; set; }

            private void FireReady()
            {
                // The field is cleared before the callback so that a later DotCompleted does not
                // report the same page again.
                var tiff = _tiff;
                _tiff = null;
                TiffReady(tiff);
            }

            public override void DotCompleted(object data)
            {
                if (_tiff != null)
                {
                    FireReady();
                }
                base.DotCompleted(data);
            }

            public override int InitPage(ref PageBmpInfo2 info, string[] colors, object data)
            {
                // Colour names are compared case-insensitively: ["Cyan","cyan"] leaves one unique
                // name. The page is then refused with -20 after DupColorNameArgs fires, without
                // creating a TiffPage or calling the wrapped events.
                var unq = colors.Distinct(StringComparer.InvariantCultureIgnoreCase).ToArray();
                if (unq.Length != colors.Length)
                {
                    _ctx.Fire<DupColorNameArgs>(new DupColorNameArgs
                    {
                        Colors = colors,
                        Unique = unq
                    });

                    return -20;
                }

                // ResXY gives the device resolution, with X at index 0 and Y at index 1.
                float[] ress = _ctx.RipDict().DeviceDict().ResXY();

                _tiff = new TiffPage
                {
                    SourceFile = string.Empty,
                    PageNo = (int)info.LogicPage,
                    Property = new ImageProperty
                    {
                        BitPC = (int)info.BitPC,
                        Height = (int)info.Height,
                        Width = (int)info.Width,
                        ResX = ress[0],
                        ResY = ress[1],
                    }
                };
                TiffCreated(_tiff);

                // The rename handler is connected once per builder. It reads _tiff each time it
                // fires, so each plate goes to whichever page is current at that moment.
                if (!_renameConnected)
                {
                    _renameConnected = true;
                    _ctx.Connect<BmpRenameArgs>((o, a) =>
                    {
                        _tiff.AddPlate(new PlateFile
                        {
                            Color = a.Color,
                            PathName = a.FinalPathName
                        });
                    });
                }

                return base.InitPage(ref info, colors, data);
            }

            public override int UninitPage(int pageNo, object data)
            {
                FireReady();
                return base.UninitPage(pageNo, data);
            }
        }

        #region 处理发生在RIP线程中，而JTPRuntime保证RIP1线程不会返回，因此可以不用套用IEnqueue保证顺序，而可以直接调用

        private abstract class Participant : RipParticipant
        {
            public IDividedWorkItem Work { get; set; }

            public ISheetFace Face
            {
                get { return (ISheetFace)Work.FindOrigin<IDocItem>().ItemData; }
            }

            public int FaceIndex
            {
                get { return Work.AncestorWithIndex<int>().DivideIndex; }
            }

            public IExecItem Root { get { return (IExecItem)Work.Ancestor(); } }

            private TiffPage _lastTiff;

            public override int Ordinal
            {
                get
                {
                    return 16;
                }
            }

            public override void BuildContext(ContextDict context)
            {
                var policy = context.Find<IDotFilePolicy>();
                context.Connect<BmpRawPathNameArgs>((o, a) =>
                {
                    string path, origin = a.PathName;
                    // Keeps the raw file's directory: "D:\out\raw1.bmp" gives "D:\out", and the
                    // renamed file is placed there.
                    path = origin.Substring(0, origin.LastIndexOf('\\'));
                    string color = a.Color;
                    color = RealColorName(color);
                    var fileName = policy.DotFileName(Face, color);
                    fileName = Path.Combine(path, fileName);
                    try
                    {
                        // An existing file with the target name is removed first so the move can
                        // succeed. If the delete or the move fails, the raw file is deleted and
                        // the exception propagates, so no BmpRenameArgs is fired.
                        File.Delete(fileName);
                        File.Move(origin, fileName);
                    }
                    catch
                    {
                        File.Delete(origin);
                        throw;
                    }
                    context.Fire(new BmpRenameArgs
                    {
                        Color = color,
                        FinalPathName = fileName,
                        OriginPathName = origin
                    });
                });
                var siblingDot = context.Find<IPageDotEvents>();
                // Replaces the context's page dot events with a TiffBuilder that forwards to the
                // previous handler, so page events pass through it first.
                context[typeof(IPageDotEvents)] = new TiffBuilder(siblingDot, context)
                {
                    TiffCreated = tiff =>
                    {
                        // _lastTiff tracks a page that was created but not yet reported, so
                        // PostRip or Broken can still publish it.
                        _lastTiff = tiff;
                    },
                    TiffReady = tiff =>
                    {
                        _lastTiff = null;
                        CallReady(context, tiff);
                    },
                };

                base.BuildContext(context);
            }

            protected abstract string RealColorName(string color);

            /// <summary>
            /// Both finished and broken RIP runs publish a pending page before the base handling.
            /// </summary>
            public override void PostRip(ContextDict context, int result)
            {
                LastReady(context);
                base.PostRip(context, result);
            }

            public override void Broken(ContextDict context, Exception e)
            {
                LastReady(context);
                base.Broken(context, e);
            }

            protected void LastReady(ContextDict context)
            {
                var last = _lastTiff;
                if (last != null)
                {
                    _lastTiff = null;
                    CallReady(context, last);
                }
            }

            protected void CallReady(ContextDict context, TiffPage tiff)
            {
                tiff.SourceFile = Face.FaceName;
                // Pages without any plate get a source name but are not published.
                if (tiff.Colors.Length > 0)
                {
                    FireReady(context, tiff);
                }
            }

            protected void FireReady(ContextDict context, TiffPage tiff)
            {
                var item = ProductItemAct.Activate(tiff);
                context.Fire(new TiffPageReadyArgs
                {
                    Item = item
                });
            }
        }
        
        private class ParticipantCOM : Participant
        {
            protected override string RealColorName(string color)
            {
                return color;
            }
        }

        private class ParticipantSEP : Participant
        {
            public string Color
            {
                get
                {
                    // In pre-separated work, the divide index is the colour name, and every plate
                    // of this run takes that colour instead of the one reported by the RIP.
                    return (string)Work.DivideIndex;
                }
            }

            protected override string RealColorName(string color)
            {
                return Color; ;
            }
        }

        private class Filter : RipFilter
        {
            public override int Ordinal
            {
                get { return 16; }
            }

            public override IRipParticipant Init(RipHold rip, IWorkItem item, ContextDict context)
            {
                Participant part;
                IDividedWorkItem work = (IDividedWorkItem)item;
                // Pre-separated origins get per-colour naming, while other items keep the RIP's
                // colour names. The item must be an IDividedWorkItem, or the cast throws.
                if (work.Origin is PresepOrigin)
                {
                    part = new ParticipantSEP();
                }
                else
                {
                    part = new ParticipantCOM();
                }
                part.Work = work;
                return FilterChain.Chain(base.Init(rip, item, context), part);
            }
        }
        #endregion

    }
}
