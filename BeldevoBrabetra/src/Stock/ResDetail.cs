/*
 * Declares the abstract data-contract base for resource details, an exception for a resource
 * missing by ID or by name, and event arguments carrying a resource row.
 */
namespace Beldevo.Brabetra.Stock
{
	using System;
	using System.Runtime.Serialization;

	[DataContract()]
	public abstract class ResDetail
	{
		protected ResDetail() { }
	}

	[Serializable]
	public class EResourceMissing : Exception
	{
		public EResourceMissing(int resID)
		{
			this.Data["ResID"] = resID;
		}
		public EResourceMissing(string resName)
		{
			this.Data["ResName"] = resName;
		}
	}

	[Serializable]
	public class ResourceEventArgs : EventArgs
	{
		public Beldevo.Brabetra.DB.Resource Resource { get; internal set; }

		/// <summary>
		/// Calls WrapRes on every read instead of storing the result.
		/// </summary>
		public IResource Wrapped { get { return ResourceExtension.WrapRes(Resource); } }
	}

	[Serializable]
	public class ResourcePreDeleteArgs : ResourceEventArgs
	{
	}

	[Serializable]
	public class ResourcePostDeleteArgs : ResourceEventArgs
	{
	}
}
