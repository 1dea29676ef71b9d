/*
 * Declares a source that enumerates a set of Type objects through KnownTypes.
 */
using System;
using System.Collections.Generic;
using Beldevo.Collections;

namespace Beldevo.Brabetra.Backup
{
    public interface IBackupTypes
    {
        IEnumerable<Type> KnownTypes();
    }
}
