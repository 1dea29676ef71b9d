/*
 * Declares a manager with paired Backup and Restore operations, each taking a type-keyed factory
 * context and a path name string.
 */
using System;
using System.Security.Cryptography;
using Beldevo.Collections;
using Beldevo.Brabetra.DB;
using Beldevo.Brabetra;
using Beldevo.Threading;

namespace Beldevo.Brabetra.Backup
{
    public interface IBackupManager
    {
        void Backup(IKeyedFactory<Type, object> ctx, string pathName);

        void Restore(IKeyedFactory<Type, object> ctx, string pathName);
    }
}
