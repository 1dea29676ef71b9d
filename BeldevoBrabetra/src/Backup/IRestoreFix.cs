/*
 * Declares Init and Fixup methods, both taking a type-keyed factory context.
 */
using Beldevo.Collections;

namespace Beldevo.Brabetra.Backup
{
    public interface IRestoreFix
    {
        void Init(IKeyedFactory<System.Type, object> ctx);

        void Fixup(IKeyedFactory<System.Type, object> ctx);
    }
}
