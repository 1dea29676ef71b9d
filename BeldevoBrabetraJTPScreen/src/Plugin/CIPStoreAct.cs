/*
 * Wraps an ICIPStore in a chain of cloak objects so its calls pass through persistence handling.
 * The static act methods build a CIPStore_persist, either around an existing store or around a
 * CIPStore_load that reads from a stream with a formatter, and hand it to ProxyInit.Init together
 * with the wrapped store, or null when loading. Inside the persist cloak, Ready and FaceReady run
 * Enter, Update and the inner call, with Leave in a finally block. The indexer, IsReady and
 * Acquire forward directly to the inner store. The load and save cloaks call Enter before each
 * call they forward, and the assembly attribute pairs the act class with the ICIPStore interface.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Beldevo.PUP;
using Beldevo.Ghost;
using Beldevo.Ghost.Persist;

[assembly: AssemblyRegistrationAttribute(typeof(Beldevo.Brabetra.JTP.Screen.Plugin.CIPStoreAct), typeof(Beldevo.Brabetra.JTP.Screen.Plugin.ICIPStore))]

namespace Beldevo.Brabetra.JTP.Screen.Plugin {
	using Cloaks;

	[System.Diagnostics.DebuggerStepThrough]
	public class CIPStoreAct {

		/// <summary>
		/// Wraps an existing store without saving it; WrapSave builds the same wrapper and then
		/// calls Persist.Update once before returning it.
		/// </summary>
		public static ICIPStore Wrapping(ICIPStore ghost) {
			var ICIPStore = new CIPStore_persist(ghost);
			ProxyInit.Init(ghost, ICIPStore);
			return ICIPStore;
		}

		public static ICIPStore WrapSave(ICIPStore ghost) {
			var ICIPStore = new CIPStore_persist(ghost);
			ProxyInit.Init(ghost, ICIPStore);
			ICIPStore.Persist.Update();
			return ICIPStore;
		}

		/// <summary>
		/// The store comes from the stream and formatter, so there is no existing store to give
		/// ProxyInit and null is passed.
		/// </summary>
		public static ICIPStore Activate(Stream s, IFormatter f) {
			var ICIPStore = new CIPStore_persist(s, f);
			ProxyInit.Init(null, ICIPStore);
			return ICIPStore;
		}

		/// <summary>
		/// A new empty CIPStore goes through WrapSave, so a freshly created store gets an immediate
		/// Persist.Update.
		/// </summary>
		public static ICIPStore Activate() {
			ICIPStore ghost = new JTP.Screen.Plugin.CIPStore();
			return WrapSave(ghost);
		}
	}
}

namespace Beldevo.Brabetra.JTP.Screen.Plugin.Cloaks {
	[Serializable]
	[System.Diagnostics.DebuggerStepThrough]
	public class CIPStore_persist : PersistCloak<ICIPStore>, ICIPStore {

		public CIPStore_persist(ICIPStore next) {
			_inner = next;
			InitNextCloak(next);
			Saving = new CIPStore_save(next);
		}

		/// <summary>
		/// The loader gets this cloak as its outer and becomes the inner target, while the save
		/// cloak is built with no store to forward to.
		/// </summary>
		public CIPStore_persist(System.IO.Stream s, System.Runtime.Serialization.IFormatter f) {
			var load = new CIPStore_load(this, s, f);
			_inner = load;
			InitLoad(load);
			Saving = new CIPStore_save(null);
		}

		public override System.Type ActivatorType {
			get { return typeof(CIPStoreAct); }
		}

		public System.Collections.Generic.Dictionary<string, string> this[int faceInx] {
			get { return _inner[faceInx]; }
		}

		public bool IsReady(int faceInx) {
			return _inner.IsReady(faceInx);
		}

		/// <summary>
		/// Leave runs in the finally block, so it still pairs with Enter when Update or the inner
		/// Ready throws.
		/// </summary>
		public void Ready(int faceInx, string color, string file) {
			Enter();
			try {
				Update();
				_inner.Ready(faceInx, color, file);
			} finally {
				Leave();
			}
		}

		public void FaceReady(int faceInx, string inkFile) {
			Enter();
			try {
				Update();
				_inner.FaceReady(faceInx, inkFile);
			} finally {
				Leave();
			}
		}

		/// <summary>
		/// Unlike Ready and FaceReady, Acquire and the indexer are not wrapped in Enter, Update and
		/// Leave.
		/// </summary>
		public string Acquire(int faceInx) {
			return _inner.Acquire(faceInx);
		}
	}

	[System.Diagnostics.DebuggerStepThrough]
	public class CIPStore_load : LoadingCloak<ICIPStore>, ICIPStore {

		/// <summary>
		/// This constructor only sets the inner store; the stream constructor passes outer, stream
		/// and formatter to the base and assigns no _inner itself.
		/// </summary>
		public CIPStore_load(ICIPStore next) {
			_inner = next;
		}

		public CIPStore_load(PersistCloak<ICIPStore> outer, System.IO.Stream s, System.Runtime.Serialization.IFormatter f)
			: base(outer, s, f) {
		}

		public System.Collections.Generic.Dictionary<string, string> this[int faceInx] {
			get { Enter(); return _inner[faceInx]; }
		}

		public bool IsReady(int faceInx) {
			Enter();
			return _inner.IsReady(faceInx);
		}

		public void Ready(int faceInx, string color, string file) {
			Enter();
			_inner.Ready(faceInx, color, file);
		}

		public void FaceReady(int faceInx, string inkFile) {
			Enter();
			_inner.FaceReady(faceInx, inkFile);
		}

		public string Acquire(int faceInx) {
			Enter();
			return _inner.Acquire(faceInx);
		}
	}

	[System.Diagnostics.DebuggerStepThrough]
	public class CIPStore_save : SavingCloak<ICIPStore>, ICIPStore {

		public CIPStore_save(ICIPStore next) {
			_inner = next;
		}

		public System.Collections.Generic.Dictionary<string, string> this[int faceInx] {
			get { Enter(); return _inner[faceInx]; }
		}

		public bool IsReady(int faceInx) {
			Enter();
			return _inner.IsReady(faceInx);
		}

		public void Ready(int faceInx, string color, string file) {
			Enter();
			_inner.Ready(faceInx, color, file);
		}

		public void FaceReady(int faceInx, string inkFile) {
			Enter();
			_inner.FaceReady(faceInx, inkFile);
		}

		public string Acquire(int faceInx) {
			Enter();
			return _inner.Acquire(faceInx);
		}
	}
}
