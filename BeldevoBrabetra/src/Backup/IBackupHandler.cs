/*
 * Declares a handler with Init and Backup methods, each given a type-keyed factory context.
 */
using System;
using Beldevo.Collections;

namespace Beldevo.Brabetra.Backup
{
    public interface IBackupHandler
    {
        void Init(IKeyedFactory<Type, object> ctx);

        void Backup(IKeyedFactory<Type, object> ctx);
    }
}
