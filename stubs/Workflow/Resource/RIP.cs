// Stand-in for the workflow engine's RIP resource (Beldevo.Workflow.Resource.RIP): a RIP instance
// of a host's cluster, over the RIP's COM object (Beldevo.RIP.Interop.RipInst). Loading it needs
// the licence, which the licence stand-in never gives.
using System;
using Beldevo.Interop;
using Beldevo.RIP.Interop;
using Beldevo.Workflow.Resource.License;

namespace Beldevo.Workflow.Resource.RIP
{
    [Serializable]
    public class RipInstIA : IResInst, IResource, IDisposable
    {
        public RipInstIA()
        {
            IdleTime = TimeSpan.FromMinutes(10);
        }

        public string Host { get; set; }

        public uint DongleID { get; set; }

        /// <summary>The RIP module to load, e.g. PDFRIP.dll.</summary>
        public string ModuleName { get; set; }

        public CMSModule ActiveCMS { get; set; }

        /// <summary>How long the RIP may stay idle before it unloads; zero: never.</summary>
        public TimeSpan IdleTime { get; set; }

        /// <summary>The RIP's COM object, once loaded.</summary>
        public RipInst Inner { get; private set; }

        public IResource Resource
        {
            get { return this; }
        }

        /// <summary>An acquirer hears when the RIP is taken for work; it never is here, so none is kept.</summary>
        public void Register(IAcquire acquire)
        {
        }

        /// <summary>Loads the RIP; false when the licence or the RIP refuses.</summary>
        public bool Load()
        {
            if (!LicenseService.Authorized(DongleID, ModuleName))
                return false;
            var host = COMActivator.CreateExeHost();
            var inner = (RipInst)COMActivator.HostCOM<RipInst>(host, ModuleName + "@" + Host);
            inner.COMHost = host;
            if (inner.Load(ModuleName, DongleID, (int)ActiveCMS) != 0)
                return false;
            Inner = inner;
            return true;
        }

        public void Kill()
        {
            if (Inner != null)
                Inner.Unload();
            Inner = null;
        }

        public void Reload()
        {
            Kill();
            Load();
        }

        public void Dispose()
        {
            Kill();
        }
    }
}

namespace Beldevo.Workflow.Resource.License
{
    /// <summary>
    /// Stand-in for the platform's licence service: there is no dongle here, so the dongle ID is
    /// 0 and no module is authorised.
    /// </summary>
    public static class LicenseService
    {
        public static uint DongleID()
        {
            return 0;
        }

        public static bool Authorized(uint dongleID, string module)
        {
            return false;
        }
    }
}
