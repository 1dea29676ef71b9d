// Stand-in for Beldevo.Ghost and Beldevo.PUP, the maker's persistence library: an object of a
// [Persist] class is wrapped in generated "cloaks" that save it whenever it changes, and can be
// brought back from what was saved. Here the persistence is given no store, and nothing brings a
// saved object back: saving keeps nothing.
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;

namespace Beldevo.Ghost
{
    /// <summary>A class whose objects are kept by the persistence.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PersistAttribute : Attribute
    {
    }

    /// <summary>A constructor whose new object is saved at once.</summary>
    [AttributeUsage(AttributeTargets.Constructor)]
    public sealed class BornSaveAttribute : Attribute
    {
    }

    /// <summary>A method that changes the object, so that it is saved.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class UpdatingAttribute : Attribute
    {
    }

    /// <summary>The base of persistent objects: Update saves the object through the cloak that wraps it (nothing here).</summary>
    [Serializable]
    public abstract class Platformed
    {
        protected void Update()
        {
        }
    }

    /// <summary>Saves an object: it has no store here, so it keeps nothing.</summary>
    public class PersistSink
    {
        public void Update()
        {
        }
    }
}

namespace Beldevo.Ghost.Persist
{
    using Beldevo.Ghost;

    /// <summary>A layer over the object of type T; the calls go to _inner.</summary>
    [Serializable]
    public abstract class Cloak<T> where T : class
    {
        protected T _inner;

        [NonSerialized]
        readonly object gate = new object();

        protected void Enter()
        {
            Monitor.Enter(gate ?? this);
        }

        protected void Leave()
        {
            Monitor.Exit(gate ?? this);
        }

        public T Inner
        {
            get { return _inner; }
        }
    }

    /// <summary>The outer layer: it saves the object (Persist) and knows the class that activates it again.</summary>
    [Serializable]
    public abstract class PersistCloak<T> : Cloak<T> where T : class
    {
        [NonSerialized]
        PersistSink persist = new PersistSink();

        public PersistSink Persist
        {
            get { return persist; }
        }

        /// <summary>The layer that saves.</summary>
        protected SavingCloak<T> Saving { get; set; }

        public abstract Type ActivatorType { get; }

        /// <summary>Wraps next, the object itself (ProxyInit.Init joins them).</summary>
        protected void InitNextCloak(T next)
        {
            _inner = next;
        }

        /// <summary>Takes the loaded object from the loading layer.</summary>
        protected void InitLoad(LoadingCloak<T> load)
        {
            _inner = load.Inner;
        }

        protected void Update()
        {
            persist.Update();
        }
    }

    /// <summary>The layer that loads the object from a stream.</summary>
    [Serializable]
    public abstract class LoadingCloak<T> : Cloak<T> where T : class
    {
        protected LoadingCloak()
        {
        }

        protected LoadingCloak(PersistCloak<T> outer, Stream s, IFormatter f)
        {
            _inner = (T)f.Deserialize(s);
        }
    }

    /// <summary>The layer through which the object is saved.</summary>
    [Serializable]
    public abstract class SavingCloak<T> : Cloak<T> where T : class
    {
    }
}

namespace Beldevo.PUP
{

    /// <summary>Registers the class that activates the persistent objects of an interface.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AssemblyRegistrationAttribute : Attribute
    {
        public AssemblyRegistrationAttribute(Type activator, Type contract)
        {
            Activator = activator;
            Contract = contract;
        }

        public Type Activator { get; private set; }

        public Type Contract { get; private set; }
    }

    public static class ProxyInit
    {
        /// <summary>Joins an object (null when it is being loaded) to the cloak that wraps it, so that its own changes are saved; nothing is saved here.</summary>
        public static void Init(object ghost, object proxy)
        {
        }
    }
}
