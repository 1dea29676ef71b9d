// Stand-in for the workflow platform's JTP base (Beldevo.Workflow.DigiPress.PlatformService): the
// platform creates a JTP, initialises it, adds its slaves (RIP machines), connects it, and hands
// it operations to run. The platform cannot be had: IPlatformJTP is the entry a host program calls.
using System;
using Beldevo.Workflow.Execute;
using Beldevo.Workflow.Process;
using Beldevo.Workflow.Resource.License;

namespace Beldevo.Workflow.DigiPress.PlatformService
{
    /// <summary>Type of a message to the operator.</summary>
    public enum RIPTipType : byte
    {
        Message = 0,
        Warning = 1,
        Error = 2,
    }

    /// <summary>The calls of the platform on a JTP, in their order.</summary>
    public interface IPlatformJTP
    {
        void Initialize();

        void AddSlaveHost(string host);

        void ConnectPlatform(object platform, uint jtpID);

        void StartMonitor();

        void Run(IOper oper);

        void Stop();
    }

    public abstract class PlatformedJTP : IPlatformJTP
    {
        uint jtpID;

        public string MachineName { get; set; }

        /// <summary>The ID of the licence dongle (0: none).</summary>
        public uint DongleID
        {
            get { return LicenseService.DongleID(); }
        }

        public uint JtpID()
        {
            return jtpID;
        }

        /// <summary>The platform's map of the running processes' executions: nothing here looks one up, so it keeps none.</summary>
        public void Map(uint procID, IExecution exec)
        {
        }

        public void RemoveMap(uint procID)
        {
        }

        protected abstract void Init();

        protected abstract void AddSlave(string host);

        protected virtual void Connect(object pIUnk, uint dwJTPID)
        {
        }

        protected abstract void StopJTP();

        protected abstract void MonitorLoad();

        protected abstract void RunOP(IOper iOper);

        void IPlatformJTP.Initialize()
        {
            Init();
        }

        void IPlatformJTP.AddSlaveHost(string host)
        {
            AddSlave(host);
        }

        void IPlatformJTP.ConnectPlatform(object platform, uint id)
        {
            jtpID = id;
            Connect(platform, id);
        }

        void IPlatformJTP.StartMonitor()
        {
            MonitorLoad();
        }

        void IPlatformJTP.Run(IOper oper)
        {
            RunOP(oper);
        }

        void IPlatformJTP.Stop()
        {
            StopJTP();
        }
    }

    /// <summary>Raised (ExtPoint.Services.Fire) when a JTP has connected its RIPs.</summary>
    [Serializable]
    public class JTPInitArgs : EventArgs
    {
        public uint JtpID { get; set; }

        public IProcessHost SlaveRIP { get; set; }
    }

    /// <summary>The server's settings: values of HKLM\SOFTWARE\Beldevo\Elecroc.</summary>
    public static class ServerConfig
    {
        /// <summary>True for "true" (any case) or a non-zero number; false when the value is missing.</summary>
        public static bool ValueBool(string name)
        {
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Beldevo\Elecroc"))
            {
                object val = key == null ? null : key.GetValue(name);
                if (val == null)
                    return false;
                bool b;
                if (bool.TryParse(val.ToString(), out b))
                    return b;
                long n;
                return long.TryParse(val.ToString(), out n) && n != 0;
            }
        }
    }
}
