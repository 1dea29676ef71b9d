/*
 * A marker with no data, allowed once on a class or struct and not inherited by subclasses.
 */
using System;

namespace Beldevo.Brabetra.Backup
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
	public class BackupContractAttribute : Attribute
	{
		public BackupContractAttribute()
		{
		}
	}
}
