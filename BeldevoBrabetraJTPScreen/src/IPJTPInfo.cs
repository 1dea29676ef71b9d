/*
 * COM interface, IUnknown-based with a fixed GUID, exposing one status call whose int result is
 * returned directly, not turned into an exception, because of PreserveSig.
 */
using System;
using System.Runtime.InteropServices;

namespace Beldevo.Brabetra.JTP.Screen
{
    /// <summary>
    /// 因为昨日PEP的说明文档中说明：PJTP_Status未被Workflow平台调用，故此已。不过此COM调用方法照旧保留
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("8D9E67B4-BA63-4683-971D-7B9E6A072A34")]
    interface IPJTPInfo
    {
        [PreserveSig]
        int PJTPStatus();
    }
}
