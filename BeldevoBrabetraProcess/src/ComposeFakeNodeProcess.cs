/*
 * Acts as a node process that refuses work. Commit, FlowIn and setting Hold each throw
 * NotSupportedException, while reading Hold always returns false, so callers can still query the
 * hold state without failing.
 */
using System.Collections.Generic;
using Beldevo.Brabetra.Stock;

namespace Beldevo.Brabetra.Process
{
    public class ComposeFakeNodeProcess : NodeProcessDef
    {
        public override int Commit(IEnumerable<IResource> res, int prior, params string[] extensions)
        {
            throw new System.NotSupportedException();
        }

        public override int FlowIn(IEnumerable<IResource> res, int prior)
        {
            throw new System.NotSupportedException();
        }

        public override bool Hold
        {
            get
            {
                return false;
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }
    }

}
