/*
 * Wraps one NodeResIn row, which links a node to a resource, and reads its resource ID, index,
 * node ID and writable stamp straight from that row. The hash code is the row's ID, and Equals
 * compares the rows with ==. ResRefStamp is a detached holder for the ID, index and stamp.
 */
using System;
using Beldevo.Brabetra.Stock;
using Beldevo.Brabetra.DB;


namespace Beldevo.Brabetra.Process
{
    public class ResRefBox : IEquatable<ResRefBox>
	{
		public NodeResIn DBRow { get; set; }
		public int ResID
		{
			get { return DBRow.ResID; }
		}
		public int Index
		{
			get { return DBRow.Inx; }
		}
		public int NodeID
		{
			get { return DBRow.NodeID; }
		}


		public override int GetHashCode()
		{
			return DBRow.ID;
		}
		public override bool Equals(object obj)
		{
			if (object.ReferenceEquals(this, obj))
				return true;
			var other = obj as ResRefBox;
			if (other == null)
				return false;
			return Equals(other);
		}
		public bool Equals(ResRefBox other)
		{
			return other.DBRow == this.DBRow;
		}


		public DateTime? Stamp
		{
			get { return DBRow.ResStamp; }
			set { DBRow.ResStamp = value; }
		}
		public IResource WrapRes()
		{
			return DBRow.Resource.WrapRes();
		}
		public void Remove()
		{
			DBRow.RemoveRef();
		}
	}

    public class ResRefStamp
    {
        public int ResID;
        public int Index;
        public DateTime? Stamp;
    }
}
