/*
 * Prepares each operation's RIP work from its job ticket, through input wrappers and RIP filters
 * that pass data along in the step parameters. WrapJDFParam fills the RIP and device dictionaries
 * and stores the screen info. WrapGenSpotPolicy derives the spot rule from the ticket and that
 * device dictionary and stores it under PISpotPolicy.SpotRuleKey(), where PISpotPolicy's filter
 * reads it back into each run's RIP dictionary. WrapSheetFace fills missing face spot lists, and
 * WrapProgress counts an operation's document items and reports the share completed. PIBlankiller
 * wraps the context's dot-file policy so that each FmpPolicy gets the ticket's NoBlank flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Beldevo.Brabetra.JTP.Screen.JDF;
using Beldevo.RIP;
using Beldevo.Workflow.Document;
using Beldevo.Workflow.Process;
using Beldevo.Workflow.Process.RIP;
using Beldevo.Workflow.Process.RIP.Ticket;

namespace Beldevo.Brabetra.JTP.Screen.Plugin
{
    /// <summary>
    /// Builds the RIP parameters of an operation from its job ticket: the device (size,
    /// resolution, colours, calibration, screening, and the RIP's page settings), the colour
    /// management, fonts and trapping; and keeps the screening of every separation in the step
    /// (typeof(ScreenInfo)) for the marks.
    /// </summary>
    public class WrapJDFParam : WrapInputV
    {
        public override int Ordinal
        {
            get { return -10; }
        }

        public override bool Wrap(object input, IEnqueue call)
        {
            var item = input as IExecItem;
            if (item == null)
                return false;
            // This is a cast, not an as, so an exec item whose Origin is not an OperItem throws
            // InvalidCastException.
            var oper = (OperItem)item.Origin;
            var jdf = oper.Jdf;

            var rip = item.RipParam();
            var device = rip.DeviceDict();
            // The ticket's device entries are copied first and GetRipDict's entries after them, so
            // a key present in both keeps the GetRipDict value.
            foreach (DictionaryEntry e in TicketJDF.DeviceDict(jdf))
                device[e.Key] = e.Value;
            foreach (DictionaryEntry e in TicketJDF.GetRipDict(jdf))
                device[e.Key] = e.Value;
            // These two write into the raw dictionary after the merge and may overwrite merged
            // keys. FillScreen needs the raw dictionary to be a Hashtable, or the cast throws.
            TicketJDF.TransferCommercial(jdf, device.RawDict);
            TicketJDF.FillScreen(jdf, (Hashtable)device.RawDict);

            // Colour management entries go at the top level of the RIP parameters, not into the
            // device dictionary.
            foreach (DictionaryEntry e in TicketJDF.GetCMMDict(jdf))
                rip[e.Key] = e.Value;
            TicketJDF.FillBeldevoDict(jdf, rip.RawDict);
            TicketJDF.FillRipTrapDict(jdf, rip.RawDict);

            item.StepParam()[typeof(ScreenInfo)] = TicketJDF.AllScreenInfo(jdf);
            return false;
        }
    }

    /// <summary>
    /// The spot rule of an operation (TicketJDF.SpotRule: the spots with a policy of their own)
    /// is kept in the step under SpotRuleKey(); its filter hands the policies to the RIP, in the
    /// device's "SpotPolicy" table keyed "(name)".
    /// </summary>
    [Serializable]
    public class PISpotPolicy : IPlugin, IPluginInit
    {
        public static object SpotRuleKey()
        {
            // The type object is the key. WrapGenSpotPolicy writes through this method and the
            // filter below reads through it, so both agree on the key.
            return typeof(Dictionary<string, SpotPolicy>);
        }

        class Filter : RipFilter
        {
            public override int Ordinal
            {
                get { return -10; }
            }

            public override IRipParticipant Init(RipHold rip, IWorkItem item, ContextDict context)
            {
                // The as gives null when nothing, or another type, is stored, and then no
                // SpotPolicy table is set.
                var rule = item.StepParam()[SpotRuleKey()] as Dictionary<string, SpotPolicy>;
                if (rule != null)
                {
                    var table = new Hashtable();
                    // A spot named "Orange" becomes the key "(Orange)".
                    foreach (var spot in rule)
                        table[string.Format("({0})", spot.Key)] = new Hashtable
                        {
                            { "useCustom", spot.Value.useCustom },
                            { "CMYK", spot.Value.cmyk },
                            { "Replaced", spot.Value.replaced },
                        };
                    // Replaces any SpotPolicy table already in the device dictionary.
                    context.RipDict().DeviceDict()["SpotPolicy"] = table;
                }
                return base.Init(rip, item, context);
            }
        }

        public void Initiate(IProcessHost host)
        {
            host.Starting += (o, a) => FilterChain.Chain(host.Filters(), new Filter());
        }

        public void Shutdown(IProcessHost host)
        {
        }

        public void Install(IPlugSite site)
        {
            site.RegisterActSink(this);
        }

        public void Uninstall(IPlugSite site)
        {
        }
    }

    /// <summary>Works out the spot rule of an operation once its device parameters are built.</summary>
    public class WrapGenSpotPolicy : WrapInputV
    {
        public override int Ordinal
        {
            get { return -9; }
        }

        public override bool Wrap(object input, IEnqueue call)
        {
            var item = input as IExecItem;
            if (item == null)
                return false;
            var oper = (OperItem)item.Origin;
            // Reads the device dictionary that WrapJDFParam fills, so that wrapper must have run
            // on the item first.
            item.StepParam()[PISpotPolicy.SpotRuleKey()] = TicketJDF.SpotRule(oper.Jdf, item.RipParam().DeviceDict());
            return false;
        }
    }

    /// <summary>Gives a sheet face that has no spot list the spots of its pages.</summary>
    public class WrapSheetFace : WrapInputV
    {
        public override int Ordinal
        {
            get { return -5; }
        }

        public override bool Wrap(object input, IEnqueue call)
        {
            var item = input as IDividedWorkItem;
            // Any item that is not a divided work item over a document item holding a SheetFace
            // falls through to null and is left alone.
            var doc = item == null ? null : item.Origin as IDocItem;
            var face = doc == null ? null : doc.ItemData as SheetFace;
            // Only a null list is filled; an empty list is kept as it is.
            if (face != null && face.SpotList == null)
            {
                face.FillSpots();
                // A spot found on several pages is listed once, in first-seen order, as judged by
                // SpotItem's equality.
                face.SpotList = face.Pages.SelectMany(o => o.Spots).Distinct().ToArray();
            }
            return false;
        }
    }

    /// <summary>Reports the progress of an operation: "Screen/percent" of its faces done.</summary>
    public class WrapProgress : WrapInputV
    {
        /// <summary>
        /// A counter that the exec item stores in the step parameters and each document item reads
        /// back. Every access to it takes a lock.
        /// </summary>
        class Progress
        {
            public int Total;
            public int Done;
        }

        public override int Ordinal
        {
            get { return -5; }
        }

        public override bool Wrap(object input, IEnqueue call)
        {
            var item = input as IWorkItem;
            if (item == null)
                return false;
            var oper = item.Ancestor().Origin as OperItem;
            if (oper == null)
                return false;
            var step = item.StepParam();
            // The exec item stores a fresh counter. Items that find no counter, or are not built
            // on a document item, are not counted.
            if (item is IExecItem)
            {
                step[typeof(Progress)] = new Progress();
                return false;
            }
            var progress = step[typeof(Progress)] as Progress;
            if (progress == null || !(item.Origin is IDocItem))
                return false;
            // Total grows as document items are wrapped. With four items counted, the completions
            // report 25, 50, 75 and 100.
            lock (progress) progress.Total++;
            item.StatusChanged += (o, a) =>
            {
                if (!WorkItem.IsCompleted(a.Changed))
                    return;
                int percent;
                // Integer division rounds down, so one of three done reports Screen/33.
                lock (progress) percent = ++progress.Done * 100 / progress.Total;
                oper.Oper.ReportPrg(string.Format("Screen/{0}", percent));
            };
            return false;
        }
    }

    /// <summary>
    /// Leaves blank plates out of the output, unless the ticket asks for them
    /// (RipDotParam.NoBlank): the FmpPolicy of each face gets NoBlank.
    /// </summary>
    [Serializable]
    public class PIBlankiller : IPlugin, IPluginInit
    {
        class BlankPolicy : IDotFilePolicy
        {
            public IDotFilePolicy Next { get; set; }

            public bool NoBlank { get; set; }

            public string DotFileName(ISheetFace face, string color)
            {
                return Next.DotFileName(face, color);
            }

            public FmpPolicy Policy(string path)
            {
                var policy = Next.Policy(path);
                policy.NoBlank = NoBlank ? 1 : 0;
                return policy;
            }
        }

        class Filter : RipFilter
        {
            public override int Ordinal
            {
                get { return 1; }
            }

            public override IRipParticipant Init(RipHold rip, IWorkItem item, ContextDict context)
            {
                var next = context.Find<IDotFilePolicy>();
                // Wraps only a policy already in the context, such as the one PIDotFileDef's
                // filter stores. Its NoBlank comes from the step's RipDotParam.
                if (next != null)
                    context[typeof(IDotFilePolicy)] = new BlankPolicy
                    {
                        Next = next,
                        NoBlank = item.StepDict().Find<RipDotParam>().NoBlank
                    };
                return base.Init(rip, item, context);
            }
        }

        public void Initiate(IProcessHost host)
        {
            host.Starting += (o, a) => FilterChain.Chain(host.Filters(), new Filter());
        }

        public void Shutdown(IProcessHost host)
        {
        }

        public void Install(IPlugSite site)
        {
            site.RegisterActSink(this);
        }

        public void Uninstall(IPlugSite site)
        {
        }
    }
}
