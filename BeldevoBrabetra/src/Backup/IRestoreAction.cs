/*
 * Declares one restore step that runs against a type-keyed factory context and returns a bool.
 */
using Beldevo.Collections;

namespace Beldevo.Brabetra.Backup
{
    public interface IRestoreAction
    {
        bool Restore(IKeyedFactory<System.Type, object> ctx);
    }
}
