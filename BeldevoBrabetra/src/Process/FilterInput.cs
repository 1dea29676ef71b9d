/*
 * Wraps another INodeProcess, held in Next, and lets through only the resources that the Call
 * predicate accepts. Merge, Commit and FlowIn each filter their input first and skip the wrapped
 * call entirely when nothing passes. Input and Hold are forwarded unchanged. Call must be set
 * before any filtering method runs, because Where throws on a null predicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Beldevo.Brabetra.Stock;

namespace Beldevo.Brabetra.Process
{
    public class FilterInput : NodeServiceWrap<INodeProcess>, INodeProcess
    {        
        public Func<IResource, bool> Call { get; set; }
        List<IResource> Filter(IEnumerable<IResource> res)
        {
            // ToList runs the predicate once, right away, so the callers can test Count and pass
            // the wrapped process a list that is already built.
            return res.Where(Call).ToList();
        }

        public IEnumerable<IResource> Input
        {
            get
            {
                return Next.Input;
            }
            set 
            {
                Next.Input = value;
            }
        }
        
        public void Merge(IEnumerable<IResource> res)
        {
            List<IResource> list = Filter(res);
            // If no resource passes, the wrapped Merge is not called at all.
            if (list.Count > 0) Next.Merge(list);
        }

        public bool Hold
        {
            get { return Next.Hold; }
            set { Next.Hold = value; }
        }

        public int Commit(IEnumerable<IResource> res, int prior, params string[] extensions)
        {
            List<IResource> list = Filter(res);
            // An empty filtered list returns 0 without touching Next, the same as FlowIn below.
            if (list.Count > 0) return Next.Commit(list, prior, extensions);
            else return 0;
        }

        public int FlowIn(IEnumerable<IResource> res, int prior)
        {
            List<IResource> list = Filter(res);
            if (list.Count > 0) return Next.FlowIn(list, prior);
            else return 0;
        }
    }
}
