/*
 * Base for typed resources stored in a Resource row. The common fields pass straight through to
 * the row, while the type-specific detail D is kept as XML in the row's Tag: ParseTag reads it and
 * SetTag writes it with DataContractSerializer. The IResource members that only know ResDetail
 * forward to CopyInfo and SetInfo, so they reach the typed versions. Equality and hashing follow
 * the row, so any two wrappers over one row are equal.
 */
using System;
using System.CodeDom.Compiler;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Serialization;
using System.Security.Policy;
using System.Xml.Linq;
using Beldevo.Brabetra.DB;
using System.Xml.Serialization;

namespace Beldevo.Brabetra.Stock
{
	public abstract class ConcreteRes<D> : IResource<D>, IResource, IEquatable<IResource>
		where D : ResDetail
	{
		Resource res;

		public override int GetHashCode()
		{
			return DBRow.GetHashCode();
		}

		public override bool Equals(object obj)
		{
            if (object.ReferenceEquals(this, obj)) return true;
            IResource res = obj as IResource;
            if (res == null) return false;
			return Equals(res);
		}

		public bool Equals(IResource res)
		{
			return res.DBRow == DBRow;
		}

		/// <summary>
		/// LineSplit undoes LineJoin: joining "a" and "b" gives "a\nb", which splits back to ["a",
		/// "b"]. A null input stays null.
		/// </summary>
		protected static string[] LineSplit(string val)
		{
			if (val == null) return null;
			return val.Split('\n');
		}

		protected static string LineJoin(string val1, string val2)
		{
			return val1 + '\n' + val2;
		}
		/// <summary>
		/// A null val2 adds nothing after the newline, because concatenation treats null as empty:
		/// "a" and null give "a\n".
		/// </summary>
		protected static string LineJoin(string val1, object val2)
		{
			return val1 + '\n' + val2;
		}
		protected static string LineJoin(params string[] val)
		{
			if (val == null) return null;
			return String.Join("\n", val);
		}

        protected ConcreteRes(Resource res)
		{
			DBRow = res;
		}

		protected ConcreteRes()
		{
			// A new row starts with LastUpdate set to the current time, so Version can be read
			// before it is ever assigned.
			DBRow = new Resource { LastUpdate = DateTime.Now };
		}

		public Resource DBRow
		{
			get { return res; }
            private set { res = value; }
		}

		public byte ResType
		{
			get { return DBRow.Type; }
			set { DBRow.Type = value; }
		}

		public int ID
		{
			get { return DBRow.ID; }
		}

		public string Name
		{
			get { return DBRow.Name; }
			set { DBRow.Name = value; }
		}

		public DateTime Version
		{
			get { return DBRow.LastUpdate.Value; }
			set { DBRow.LastUpdate = value; }
		}

		public string DisplayInfo
		{
			get { return DBRow.DisplayInfo; }
			set { DBRow.DisplayInfo = value; }
		}

		public XElement TagXML
		{
			get { return DBRow.Tag; }
			set { DBRow.Tag = value; }
		}

		protected T ParseTag<T>() where T : ResDetail
		{
			// Reads the whole Tag element as one serialized T, so Tag must hold what SetTag wrote
			// for the same type.
			using (var xr = DBRow.Tag.CreateReader())
			{
				var ser = new DataContractSerializer(typeof(T));
				T info = (T)ser.ReadObject(xr);
				return info;
			}
		}

		protected void SetTag<T>(T info) where T : ResDetail
		{
			// The writer must be disposed before doc.Root is read, and the using block ensures
			// this.
			var doc = new XDocument();
			using (var xw = doc.CreateWriter())
			{
				var ser = new DataContractSerializer(typeof(T));
				ser.WriteObject(xw, info);
			}
			DBRow.Tag = doc.Root;
		}

		protected static DateTime FileLastWrite(string pathName)
		{
			return File.GetLastWriteTime(pathName);
		}

		#region IResource Members

		DateTime IResource.LastUpdate
		{
			get { return Version; }
		}

		ResDetail IResource.CopyDetail()
		{
			return CopyInfo();
		}

		/// <summary>
		/// The cast throws InvalidCastException when info is not a D.
		/// </summary>
		void IResource.SetDetail(ResDetail info)
		{
			SetInfo((D)info);
		}

		#endregion

		#region IResource<D> Members

		/// <summary>
		/// By default each call parses a new object from Tag, so changes to it do not reach the row
		/// until SetInfo is called.
		/// </summary>
		public virtual D CopyInfo()
		{
			return ParseTag<D>();
		}

		public virtual void SetInfo(D info)
		{
			SetTag<D>(info);
		}

		#endregion
	}
}
