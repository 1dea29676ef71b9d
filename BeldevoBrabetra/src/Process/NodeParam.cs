/*
 * Abstract node parameter that subclasses write to, and read back from, a stream.
 */
using System;
using System.IO;
using Beldevo.Brabetra.DB;
using Beldevo.Brabetra.Stock;


namespace Beldevo.Brabetra.Process
{
	[Serializable]
	public abstract class NodeParam
	{
		public abstract void Save(Stream param);

		public abstract void Load(Stream param);
	}
}
