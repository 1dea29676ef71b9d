/*
 * Wraps a DB.Node row as typed node objects. NodeBase maps the row's columns to properties and
 * stores a detail object in the row's Tag XML through DataContractSerializer. NodeBase<D> exposes
 * that tag as detail type D through INode. JTPNode<D> adds the row's JTP and a per-node XML
 * parameter file, read and written under locks from a shared LockShop keyed by the lower-cased
 * file path.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.Serialization;
using System.Xml;
using Beldevo.Brabetra.DB;
using Beldevo.Threading;
using System.Xml.Resolvers;
using Beldevo.Collections;
using Beldevo.Brabetra.JTP;

namespace Beldevo.Brabetra.Process
{
    public abstract class NodeBase
    {
        /// <summary>
        /// Leaves DBRow null; every node property dereferences DBRow, so they need the constructor
        /// that takes a row.
        /// </summary>
        protected NodeBase()
        {
        }

        protected NodeBase(DB.Node node)
        {
            DBRow = node;
        }


        /// <summary>
        /// Set only by a constructor; each property below reads or writes this row directly.
        /// </summary>
        public Node DBRow { get; private set; }

        #region Node Attributes

        public int ID
        {
            get
            {
                return DBRow.ID;
            }
        }

        public int JobID
        {
            get
            {
                return DBRow.JobID;
            }
            set
            {
                DBRow.JobID = value;
            }
        }

        public int JobNodeID
        {
            get
            {
                return DBRow.NodeID;
            }
            set
            {
                DBRow.NodeID = value;
            }
        }

        public int NodeType
        {
            get
            {
                return DBRow.NodeType;
            }
            set
            {
                DBRow.NodeType = value;
            }
        }

        public string Alias
        {
            get
            {
                // TrimEnd(null) removes trailing white-space characters from the stored alias.
                return DBRow.Alias.TrimEnd(null);
            }
            set
            {
                DBRow.Alias = value;
            }
        }

        /// <summary>
        /// Stored as space-separated invariant-culture numbers. An empty or all-whitespace string
        /// reads as four zeros; otherwise each piece is parsed, so the array length equals the
        /// piece count. Example: "1.5 2 10 20" reads as {1.5, 2, 10, 20}. Writing null stores an
        /// empty string; a non-null value needs at least four elements, and any elements beyond the
        /// fourth are dropped.
        /// </summary>
        public float[] BoundBox
        {
            get
            {
                string val = DBRow.BBox.TrimEnd(null);
                if (val.Length == 0)
                {
                    float[] def = new float[4];
                    return def;
                }

                string[] splits = val.Split(' ');
                return (from o in splits
                        let i = ScaleFormatCvt(o)
                        select i).ToArray();

                float ScaleFormatCvt(string num)
                {
                    float f;
                    // The TryParse result is ignored, so an unparsable piece becomes 0.
                    float.TryParse(num, NumberStyles.Any, CultureInfo.InvariantCulture, out f);
                    return f;
                }
            }
            set
            {
                if (value == null)
                {
                    DBRow.BBox = string.Empty;
                    return;
                }
                DBRow.BBox = string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}",
                    value[0], value[1], value[2], value[3]);
            }
        }

        public DBNodeStatus Status
        {
            get
            {
                return (DBNodeStatus)DBRow.Status;
            }
            set
            {
                DBRow.Status = (int)value;
            }
        }

        #endregion
        #region Default Tag

        /// <summary>
        /// Shared by all node instances and filled on first use by the Lock property.
        /// </summary>
        protected static LockShop _paramLock;

        /// <summary>
        /// Returns null when the row has no Tag; otherwise it deserializes the Tag element as T,
        /// which must match the data contract that was written, such as by SetTag with the same
        /// type.
        /// </summary>
        protected T ParseTag<T>()
            where T : NodeDetail
        {
            if (DBRow.Tag == null) return default(T);
            using (var reader = DBRow.Tag.CreateReader())
            {
                DataContractSerializer ds = new DataContractSerializer(typeof(T));
                return (T)ds.ReadObject(reader);
            }

        }

        /// <summary>
        /// Serializes info into a new XDocument and stores its root as the row's Tag, replacing any
        /// earlier tag. The writer is disposed before Root is read so that the written content is
        /// complete.
        /// </summary>
        protected void SetTag<T>(T info)
            where T : NodeDetail
        {
            XDocument tag = new XDocument();
            using (var writor = tag.CreateWriter())
            {
                DataContractSerializer ds = new DataContractSerializer(typeof(T));
                ds.WriteObject(writor, info);
            }
            DBRow.Tag = tag.Root;
        }

        /// <summary>
        /// Resolves LockShop from ExtPoint.Services on first access and reuses the stored instance
        /// after that.
        /// </summary>
        protected static LockShop Lock
        {
            get
            {
                if (_paramLock == null) _paramLock = ExtPoint.Services.Find<LockShop>();
                return _paramLock;
            }
        }

        #endregion


    }

    /// <summary>
    /// Binds the tag to detail type D: CopyInfo parses the tag as D or as another requested
    /// NodeDetail type, SetInfo serializes a D into it, and the INode members forward to these.
    /// </summary>
    public class NodeBase<D> : NodeBase, INode
        where D : NodeDetail
    {
        public NodeBase() : base()
        {
        }

        public NodeBase(DB.Node node) : base(node)
        {
        }

        #region INode 成员

        NodeDetail INode.CopyInfo()
        {
            return CopyInfo();
        }

        public void SetInfo(NodeDetail info)
        {
            // Throws InvalidCastException when info is a NodeDetail other than D.
            SetInfo((D)info);
        }

        public bool NoTag()
        {
            return DBRow.Tag==null;
        }

        /// <summary>
        /// Each call deserializes a new object, so changes to it are stored only by passing it to
        /// SetInfo.
        /// </summary>
        public virtual D CopyInfo()
        {
            return ParseTag<D>();
        }
        public T0 CopyInfo<T0>() where T0 : NodeDetail
        {
            return ParseTag<T0>();
        }

        public virtual void SetInfo(D info)
        {
            SetTag(info);
        }

        #endregion
    }

    /// <summary>
    /// Adds the row's JTP and the parameter XML file. The file path is built on first use and kept
    /// per instance.
    /// </summary>
    public class JTPNode<D> : NodeBase<D>, IJTPNode, INode
        where D : NodeDetail
    {
        public JTPNode() : base()
        {
        }

        public JTPNode(DB.Node node) : base(node)
        {
        }

        public JTPClass JTP
        {
            get
            {
                return DBRow.JTP.WrapJTP();
            }

            set
            {
                // Stores the wrapped entity's DBRow, so value must not be null.
                DBRow.JTP = value.DBRow;
            }
        }

        #region IJTPNode 成员
        public int? JtpID
        {
            get { return DBRow.JtpID; }
        }

        public byte JtpType
        {
            get { return DBRow.JTP.JTPType; }
        }

        protected string _paramFile;

        /// <summary>
        /// The getter loads the parameter file under a read lock and returns its root element; if
        /// loading fails, ErrorNo 2100 is raised with the file path. The setter makes value the
        /// root of a new document and saves it over the file under a write lock.
        /// </summary>
        public XmlElement Parameter
        {
            get
            {
                IDisposable lock1 = NodeBase.Lock.LockRead(ParamFileLock);
                try
                {
                    XmlDocFile doc=new XmlDocFile();
                    doc.XmlResolver = null;
                    try
                    {
                        doc.Load(ParamFile);
                    }
                    catch
                    {
                        ((ErrorNo)2100).Raise(ParamFile);
                    }

                    return doc.DocumentElement;
                }
                finally
                {
                    // The null check covers a lock call that returns no token; in that case
                    // nothing is released.
                    if (lock1 != null) lock1.Dispose();
                }
            }
            set
            {
                IDisposable lock1 = NodeBase.Lock.LockWrite(ParamFileLock);
                try
                {
                    XmlDocFile file = new XmlDocFile();
                    // The element is imported deep, with all its descendants, into the new
                    // document before it is appended as the root.
                    file.AppendChild(file.ImportNode(value, true));
                    file.Save(ParamFile);
                }
                finally
                {
                    if (lock1 != null) lock1.Dispose();
                }
            }
        }

        /// <summary>
        /// Built as JobPath(JobID) directly followed by Node{JobNodeID}.xml, with nothing inserted
        /// between them; for example, JobNodeID 5 gives a name ending in Node5.xml. Once built, the
        /// path is not rebuilt if JobID or JobNodeID changes later.
        /// </summary>
        public string ParamFile
        {
            get
            {
                if (string.IsNullOrEmpty(_paramFile))
                {
                    _paramFile = ExtPoint.Services.Find<ISystemPath>().JobPath(JobID) +
                        string.Format("Node{0}.xml", JobNodeID);
                }
                return _paramFile;
            }
        }

        protected string ParamFileLock
        {
            get
            {
                // Lower-casing makes paths that differ only in letter case share one lock key.
                return ParamFile.ToLower();
            }
        }

        #endregion
    }
}
