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

    public static class COMActivator
    {
        class NamedHost : IComHost
        {
            readonly Dictionary<string, object> objects = new Dictionary<string, object>();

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

        /// <summary>The out-of-process host: one for the whole process.</summary>
        public static IComHost CreateExeHost()
        {
            return exeHost;
        }

        /// <summary>Makes an instance of T and hosts it under the name.</summary>
        public static object HostCOM<T>(IComHost host, string name) where T : new()
        {
            object obj = new T();
            host.Add(name, obj);
            return obj;
        }
    }
}
