// Stand-in for Beldevo.Interop's COMActivator and IComHost: there is no COM here, so a "host" is
// a named table of managed objects in this process, and hosting a COM class makes a new instance
// of the managed class of that name (the stand-ins in stubs/).
using System;
using System.Collections.Generic;

namespace Beldevo.Interop
{
    public interface IComHost
    {
        /// <summary>1 when an object is hosted under the name, else 0.</summary>
        int Exist(string name);
        object Find(string name);
        void Add(string name, object obj);
    }

    /// <summary>The control of a host process: ForceExit ends it, and what it hosts goes with it.</summary>
    public interface IComHostRun
    {
        void ForceExit(int exitCode);
    }

    /// <summary>The CLR inside a COM host: named services that the host program offers.</summary>
    public interface IClrHost
    {
        /// <summary>Calls the host program's service of that name; the host here offers none.</summary>
        object HostSvc(string name, params object[] args);
    }

    /// <summary>An object hosted for one use: Dispose releases it.</summary>
    public interface IHosted<T> : IDisposable
    {
        T Instance { get; }
    }

    public static class COMActivator
    {
        class NamedHost : IComHost, IComHostRun, IClrHost
        {
            readonly Dictionary<string, object> objects = new Dictionary<string, object>();

            public void ForceExit(int exitCode)
            {
                lock (objects) objects.Clear();
            }

            public object HostSvc(string name, params object[] args)
            {
                throw new NotSupportedException("No host service " + name);
            }

            public int Exist(string name)
            {
                lock (objects) return objects.ContainsKey(name) ? 1 : 0;
            }

            public object Find(string name)
            {
                object obj;
                lock (objects) return objects.TryGetValue(name, out obj) ? obj : null;
            }

            public void Add(string name, object obj)
            {
                lock (objects) objects[name] = obj;
            }
        }

        static readonly IComHost exeHost = new NamedHost();

        /// <summary>The CLR inside the host.</summary>
        public static IClrHost CLRHost(IComHost host)
        {
            return (IClrHost)host;
        }

        /// <summary>The out-of-process host: one for the whole process.</summary>
        public static IComHost CreateExeHost()
        {
            return exeHost;
        }

        /// <summary>A new host inside this process, for the caller's own objects.</summary>
        public static IComHost CreateInprocHost()
        {
            return new NamedHost();
        }

        /// <summary>Makes an instance of T and hosts it under the name of its class.</summary>
        public static T HostCOM<T>(IComHost host) where T : new()
        {
            return HostCOM<T>(host, typeof(T).FullName);
        }

        /// <summary>Makes an instance of T and hosts it under the name.</summary>
        public static T HostCOM<T>(IComHost host, string name) where T : new()
        {
            T obj = new T();
            host.Add(name, obj);
            return obj;
        }
    }
}
