// The LINQ to SQL model of the Brabetra database (SQL Server): the entity classes of the tables
// that the base library reads and writes. Mapping attributes in the form of the O/R designer's
// output.
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Xml.Linq;

namespace Beldevo.Brabetra.DB
{
    [Table(Name="dbo.Jobs")]
    public partial class Job
    {
        /// <summary>
        /// The job's child rows, filled from the Job_Node and Job_Resource associations, which
        /// match Node.JobID and Resource.JobID to this JobID.
        /// </summary>
        private EntitySet<Node> _Nodes;
        private EntitySet<Resource> _Resources;

        public Job()
        {
            // The callbacks keep both sides in step. Adding a node or resource to a set points its
            // Job at this job, and removing one sets its Job to null.
            this._Nodes = new EntitySet<Node>(new Action<Node>(this.attach_Nodes), new Action<Node>(this.detach_Nodes));
            this._Resources = new EntitySet<Resource>(new Action<Resource>(this.attach_Resources), new Action<Resource>(this.detach_Resources));
        }

        /// <summary>
        /// The database assigns JobID. AutoSync.OnInsert copies the new value back into this object
        /// once SubmitChanges has inserted the row, so a new Job reads 0 until then.
        /// </summary>
        [Column(AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
        public int JobID { get; set; }

        /// <summary>
        /// The column is NOT NULL, so JobName has to be set before the row is inserted. NChar(32)
        /// is fixed-length, so values read back are padded with spaces.
        /// </summary>
        [Column(DbType="NChar(32) NOT NULL", CanBeNull=false)]
        public string JobName { get; set; }

        [Column(DbType="Int NOT NULL")]
        public int brdStatus { get; set; }

        /// <summary>
        /// The column is NOT NULL and the default DateTime lies before the earliest value SQL
        /// Server's datetime type holds. A new Job needs CreateTime set before it is inserted.
        /// </summary>
        [Column(DbType="DateTime NOT NULL")]
        public DateTime CreateTime { get; set; }

        [Column(DbType="Int NOT NULL")]
        public int UserID { get; set; }

        /// <summary>
        /// The only NVarChar(4000) text of the job and the only string column here that is not
        /// fixed-length.
        /// </summary>
        [Column(DbType="NVarChar(4000)", CanBeNull=true)]
        public string Comment { get; set; }

        [Column(DbType="Int NOT NULL")]
        public int Reserved { get; set; }

        /// <summary>
        /// These NChar columns are fixed-length, so a short value comes back padded with spaces to
        /// the declared length.
        /// </summary>
        [Column(DbType="NChar(32)", CanBeNull=true)]
        public string JobBillNo { get; set; }

        [Column(DbType="NChar(32)", CanBeNull=true)]
        public string CustomName { get; set; }

        [Column(DbType="NChar(256)", CanBeNull=true)]
        public string Creator { get; set; }

        [Column(DbType="NChar(32)", CanBeNull=true)]
        public string Status { get; set; }

        /// <summary>
        /// The setter keeps the same EntitySet object and replaces its contents with Assign, so the
        /// callbacks set up in the constructor stay in place.
        /// </summary>
        [Association(Name="Job_Node", Storage="_Nodes", ThisKey="JobID", OtherKey="JobID")]
        public EntitySet<Node> Nodes
        {
            get { return this._Nodes; }
            set { this._Nodes.Assign(value); }
        }

        /// <summary>
        /// Resources carry a JobID of their own as well as a NodeID, so a job's resources are found
        /// directly and not only through its nodes.
        /// </summary>
        [Association(Name="Job_Resource", Storage="_Resources", ThisKey="JobID", OtherKey="JobID")]
        public EntitySet<Resource> Resources
        {
            get { return this._Resources; }
            set { this._Resources.Assign(value); }
        }

        /// <summary>
        /// Called by _Nodes when a node is added. The node's Job setter then copies this JobID into
        /// the node's JobID.
        /// </summary>
        private void attach_Nodes(Node entity)
        {
            entity.Job = this;
        }

        /// <summary>
        /// Called when a node leaves Nodes. The node's Job setter then resets its JobID to 0.
        /// </summary>
        private void detach_Nodes(Node entity)
        {
            entity.Job = null;
        }

        /// <summary>
        /// Same pairing as for nodes: the resource's Job setter copies or clears its JobID.
        /// </summary>
        private void attach_Resources(Resource entity)
        {
            entity.Job = this;
        }

        private void detach_Resources(Resource entity)
        {
            entity.Job = null;
        }
    }

    [Table(Name="dbo.Nodes")]
    public partial class Node
    {
        /// <summary>
        /// The key fields back the foreign key columns directly. The association setters below
        /// write them without passing through the guarded JobID and JtpID properties.
        /// </summary>
        private int _JobID;
        private int? _JtpID;
        /// <summary>
        /// EntityRef defaults to empty, and its HasLoadedOrAssignedValue stays false until the
        /// related entity is loaded or assigned. The key property guards depend on that flag.
        /// </summary>
        private EntityRef<Job> _Job;
        private EntityRef<JTP> _JTP;
        private EntitySet<NodeResIn> _NodeResIns;
        private EntitySet<Resource> _Resources;
        private EntitySet<NodeChain> _NodeChain_Parents;
        private EntitySet<NodeChain> _NodeChain_Children;

        /// <summary>
        /// Each EntitySet gets this node's attach and detach callbacks, so adding a resource, input
        /// or chain row to a set points it back at this node.
        /// </summary>
        public Node()
        {
            this._Job = default(EntityRef<Job>);
            this._JTP = default(EntityRef<JTP>);
            this._NodeResIns = new EntitySet<NodeResIn>(new Action<NodeResIn>(this.attach_NodeResIns), new Action<NodeResIn>(this.detach_NodeResIns));
            this._Resources = new EntitySet<Resource>(new Action<Resource>(this.attach_Resources), new Action<Resource>(this.detach_Resources));
            this._NodeChain_Parents = new EntitySet<NodeChain>(new Action<NodeChain>(this.attach_NodeChain_Parents), new Action<NodeChain>(this.detach_NodeChain_Parents));
            this._NodeChain_Children = new EntitySet<NodeChain>(new Action<NodeChain>(this.attach_NodeChain_Children), new Action<NodeChain>(this.detach_NodeChain_Children));
        }

        /// <summary>
        /// The table's key, assigned by the database and copied back on insert. Chains, resources
        /// and NodeResIn rows all refer to this ID, not to NodeID.
        /// </summary>
        [Column(AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
        public int ID { get; set; }

        /// <summary>
        /// A plain column apart from the key ID. TicketBackup.Backup orders a job's nodes by it.
        /// </summary>
        [Column(DbType="Int NOT NULL")]
        public int NodeID { get; set; }

        [Column(Storage="_JobID", DbType="Int NOT NULL")]
        public int JobID
        {
            get { return this._JobID; }
            set
            {
                // Setting the same value does nothing. Setting a new value once Job is loaded or
                // assigned throws ForeignKeyReferenceAlreadyHasValueException, so from then on
                // only assigning Job changes the key.
                if ((this._JobID != value))
                {
                    if (this._Job.HasLoadedOrAssignedValue)
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    this._JobID = value;
                }
            }
        }

        [Column(DbType="NVarChar(256)", CanBeNull=true)]
        public string Alias { get; set; }

        /// <summary>
        /// Nullable, so a node may have no JTP. The JTP association matches this to JTP.JTPID.
        /// </summary>
        [Column(Storage="_JtpID", DbType="Int")]
        public int? JtpID
        {
            get { return this._JtpID; }
            set
            {
                // `!=` on int? is true when exactly one side is null, so setting null on a node
                // with a JTP ID counts as a change and meets the guard.
                if ((this._JtpID != value))
                {
                    if (this._JTP.HasLoadedOrAssignedValue)
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    this._JtpID = value;
                }
            }
        }

        /// <summary>
        /// An int NOT NULL column, so a new node that never sets it is stored with 0.
        /// </summary>
        [Column(DbType="Int NOT NULL")]
        public int NodeType { get; set; }

        /// <summary>
        /// BBox is kept as text up to 256 characters. TicketBackup copies it as it stands.
        /// </summary>
        [Column(DbType="NVarChar(256)", CanBeNull=true)]
        public string BBox { get; set; }

        [Column(DbType="Int NOT NULL")]
        public int Status { get; set; }

        /// <summary>
        /// UpdateCheck.Never keeps this XML column out of the WHERE clause that checks for
        /// concurrent changes on update.
        /// </summary>
        [Column(DbType="Xml", CanBeNull=true, UpdateCheck=UpdateCheck.Never)]
        public XElement Tag { get; set; }

        /// <summary>
        /// IsForeignKey marks Node as the side that holds the key. JobID here points at Job.JobID.
        /// </summary>
        [Association(Name="Job_Node", Storage="_Job", ThisKey="JobID", OtherKey="JobID", IsForeignKey=true)]
        public Job Job
        {
            get { return this._Job.Entity; }
            set
            {
                Job previousValue = this._Job.Entity;
                // Runs when the job changes, and also on the first assignment even of the same
                // value, which leaves HasLoadedOrAssignedValue true so the JobID guard applies.
                if (((previousValue != value) || (this._Job.HasLoadedOrAssignedValue == false)))
                {
                    // The reference is cleared before the Remove below. Remove calls detach_Nodes
                    // and so this setter with null, which finds the value already null and does
                    // nothing more.
                    if ((previousValue != null))
                    {
                        this._Job.Entity = null;
                        previousValue.Nodes.Remove(this);
                    }
                    this._Job.Entity = value;
                    if ((value != null))
                    {
                        // Adding to the new job's Nodes calls attach_Nodes, which sets Job to this
                        // same job again. That call finds no change and returns.
                        value.Nodes.Add(this);
                        // The key is copied from the job at this moment. For a job that is not yet
                        // inserted this is 0.
                        this._JobID = value.JobID;
                    }
                    else
                    {
                        // Clearing Job leaves JobID at 0, not at its old value.
                        this._JobID = default(int);
                    }
                }
            }
        }

        /// <summary>
        /// One-way: JTP has no collection of nodes, so unlike Job no list on the other side is
        /// updated.
        /// </summary>
        [Association(Name="JTP_Node", Storage="_JTP", ThisKey="JtpID", OtherKey="JTPID", IsForeignKey=true)]
        public JTP JTP
        {
            get { return this._JTP.Entity; }
            set
            {
                JTP previousValue = this._JTP.Entity;
                if (((previousValue != value) || (this._JTP.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        this._JTP.Entity = null;
                    }
                    this._JTP.Entity = value;
                    if ((value != null))
                    {
                        this._JtpID = value.JTPID;
                    }
                    else
                    {
                        // Clearing JTP sets JtpID to null rather than 0.
                        this._JtpID = default(int?);
                    }
                }
            }
        }

        /// <summary>
        /// Matches this node's ID, the key, to NodeResIn.NodeID.
        /// </summary>
        [Association(Name="Node_NodeResIn", Storage="_NodeResIns", ThisKey="ID", OtherKey="NodeID")]
        public EntitySet<NodeResIn> NodeResIns
        {
            get { return this._NodeResIns; }
            set { this._NodeResIns.Assign(value); }
        }

        /// <summary>
        /// Resource.NodeID holds the Node's ID, so a node's resources are the rows pointing at its
        /// key.
        /// </summary>
        [Association(Name="Node_Resource", Storage="_Resources", ThisKey="ID", OtherKey="NodeID")]
        public EntitySet<Resource> Resources
        {
            get { return this._Resources; }
            set { this._Resources.Assign(value); }
        }

        /// <summary>
        /// The names cross over: NodeChain_Parents holds the chain rows whose Child is this node,
        /// that is the links to its parents, through the Node_NodeChain_Child association.
        /// </summary>
        [Association(Name="Node_NodeChain_Child", Storage="_NodeChain_Parents", ThisKey="ID", OtherKey="Child")]
        public EntitySet<NodeChain> NodeChain_Parents
        {
            get { return this._NodeChain_Parents; }
            set { this._NodeChain_Parents.Assign(value); }
        }

        /// <summary>
        /// NodeChain_Children holds the rows whose Parent is this node, the links to its children.
        /// </summary>
        [Association(Name="Node_NodeChain_Parent", Storage="_NodeChain_Children", ThisKey="ID", OtherKey="Parent")]
        public EntitySet<NodeChain> NodeChain_Children
        {
            get { return this._NodeChain_Children; }
            set { this._NodeChain_Children.Assign(value); }
        }

        private void attach_NodeResIns(NodeResIn entity)
        {
            entity.Node = this;
        }

        private void detach_NodeResIns(NodeResIn entity)
        {
            entity.Node = null;
        }

        private void attach_Resources(Resource entity)
        {
            entity.Node = this;
        }

        private void detach_Resources(Resource entity)
        {
            entity.Node = null;
        }

        /// <summary>
        /// A chain row added to NodeChain_Parents gets this node as its Node_Child, and that setter
        /// copies this ID into Child.
        /// </summary>
        private void attach_NodeChain_Parents(NodeChain entity)
        {
            entity.Node_Child = this;
        }

        private void detach_NodeChain_Parents(NodeChain entity)
        {
            entity.Node_Child = null;
        }

        /// <summary>
        /// A row added to NodeChain_Children gets this node as Node_Parent, and Parent takes this
        /// ID.
        /// </summary>
        private void attach_NodeChain_Children(NodeChain entity)
        {
            entity.Node_Parent = this;
        }

        private void detach_NodeChain_Children(NodeChain entity)
        {
            entity.Node_Parent = null;
        }
    }

    [Table(Name="dbo.NodeChain")]
    public partial class NodeChain
    {
        /// <summary>
        /// Parent and Child hold node keys (Node.ID). The EntityRefs hold the loaded or assigned
        /// nodes at either end.
        /// </summary>
        private int _Parent;
        private int _Child;
        private EntityRef<Node> _Node_Parent;
        private EntityRef<Node> _Node_Child;

        public NodeChain()
        {
            this._Node_Parent = default(EntityRef<Node>);
            this._Node_Child = default(EntityRef<Node>);
        }

        /// <summary>
        /// Parent and Child together form the key. A given ordered pair of nodes maps to one row,
        /// and the reverse pair is a separate row.
        /// </summary>
        [Column(Storage="_Parent", DbType="Int NOT NULL", IsPrimaryKey=true)]
        public int Parent
        {
            get { return this._Parent; }
            set
            {
                if ((this._Parent != value))
                {
                    // The key can change only while no parent node is loaded or assigned. After
                    // that, only Node_Parent can change it.
                    if (this._Node_Parent.HasLoadedOrAssignedValue)
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    this._Parent = value;
                }
            }
        }

        [Column(Storage="_Child", DbType="Int NOT NULL", IsPrimaryKey=true)]
        public int Child
        {
            get { return this._Child; }
            set
            {
                if ((this._Child != value))
                {
                    if (this._Node_Child.HasLoadedOrAssignedValue)
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    this._Child = value;
                }
            }
        }

        /// <summary>
        /// DeleteOnNull: setting Node_Parent to null, as detach_NodeChain_Children does, marks this
        /// chain row for deletion on submit. The row is not kept without a parent.
        /// </summary>
        [Association(Name="Node_NodeChain_Parent", Storage="_Node_Parent", ThisKey="Parent", OtherKey="ID", IsForeignKey=true, DeleteOnNull=true)]
        public Node Node_Parent
        {
            get { return this._Node_Parent.Entity; }
            set
            {
                Node previousValue = this._Node_Parent.Entity;
                if (((previousValue != value) || (this._Node_Parent.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        this._Node_Parent.Entity = null;
                        // Removing from the old parent's set runs its detach callback. That calls
                        // this setter with null, which finds the reference already cleared and
                        // returns.
                        previousValue.NodeChain_Children.Remove(this);
                    }
                    this._Node_Parent.Entity = value;
                    if ((value != null))
                    {
                        value.NodeChain_Children.Add(this);
                        // Parent takes the node's key ID, not its NodeID column. For a node that
                        // is not yet inserted this is 0.
                        this._Parent = value.ID;
                    }
                    else
                    {
                        this._Parent = default(int);
                    }
                }
            }
        }

        /// <summary>
        /// Like Node_Parent: DeleteOnNull deletes the row when its child node is cleared.
        /// </summary>
        [Association(Name="Node_NodeChain_Child", Storage="_Node_Child", ThisKey="Child", OtherKey="ID", IsForeignKey=true, DeleteOnNull=true)]
        public Node Node_Child
        {
            get { return this._Node_Child.Entity; }
            set
            {
                Node previousValue = this._Node_Child.Entity;
                if (((previousValue != value) || (this._Node_Child.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        this._Node_Child.Entity = null;
                        previousValue.NodeChain_Parents.Remove(this);
                    }
                    this._Node_Child.Entity = value;
                    if ((value != null))
                    {
                        value.NodeChain_Parents.Add(this);
                        // Child takes the child node's key ID at the time of assignment.
                        this._Child = value.ID;
                    }
                    else
                    {
                        this._Child = default(int);
                    }
                }
            }
        }
    }

    [Table(Name="dbo.Resources")]
    public partial class Resource
    {
        /// <summary>
        /// The key fields back the JobID and NodeID columns. The EntityRefs are the job and node
        /// those keys point to.
        /// </summary>
        private int _JobID;
        private int _NodeID;
        private EntityRef<Job> _Job;
        private EntityRef<Node> _Node;
        private EntitySet<NodeResIn> _NodeResIns;
        private EntitySet<Depend> _Depend_Parents;
        private EntitySet<Depend> _Depend_Children;

        public Resource()
        {
            // The EntityRefs start empty and the three sets get this resource's callbacks, so
            // Depend and NodeResIn rows added here point back at it.
            this._Job = default(EntityRef<Job>);
            this._Node = default(EntityRef<Node>);
            this._NodeResIns = new EntitySet<NodeResIn>(new Action<NodeResIn>(this.attach_NodeResIns), new Action<NodeResIn>(this.detach_NodeResIns));
            this._Depend_Parents = new EntitySet<Depend>(new Action<Depend>(this.attach_Depend_Parents), new Action<Depend>(this.detach_Depend_Parents));
            this._Depend_Children = new EntitySet<Depend>(new Action<Depend>(this.attach_Depend_Children), new Action<Depend>(this.detach_Depend_Children));
            // A new row is stamped when it is made (ResourceExtension.CreateNew sets no stamp, and
            // the links made to it before it is stored copy it).
            this.LastUpdate = DateTime.Now;
        }

        /// <summary>
        /// The table's key, assigned by the database. Depend.Source and Destination and
        /// NodeResIn.ResID refer to it.
        /// </summary>
        [Column(AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
        public int ID { get; set; }

        [Column(DbType="NVarChar(512)", CanBeNull=true)]
        public string Name { get; set; }

        /// <summary>
        /// TinyInt maps to byte, so the type code is limited to 0 through 255.
        /// </summary>
        [Column(DbType="TinyInt NOT NULL")]
        public byte Type { get; set; }

        /// <summary>
        /// Same guard as Node.JobID: once Job is loaded or assigned, a different value throws.
        /// </summary>
        [Column(Storage="_JobID", DbType="Int NOT NULL")]
        public int JobID
        {
            get { return this._JobID; }
            set
            {
                if ((this._JobID != value))
                {
                    if (this._Job.HasLoadedOrAssignedValue)
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    this._JobID = value;
                }
            }
        }

        /// <summary>
        /// Holds the owning node's key ID. The guard throws once Node is loaded or assigned.
        /// </summary>
        [Column(Storage="_NodeID", DbType="Int NOT NULL")]
        public int NodeID
        {
            get { return this._NodeID; }
            set
            {
                if ((this._NodeID != value))
                {
                    if (this._Node.HasLoadedOrAssignedValue)
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    this._NodeID = value;
                }
            }
        }

        /// <summary>
        /// An int NOT NULL column, so a resource that never sets it is stored with 0.
        /// </summary>
        [Column(DbType="Int NOT NULL")]
        public int Inx { get; set; }

        [Column(DbType="Int NOT NULL")]
        public int Status { get; set; }

        /// <summary>
        /// Nullable in the database, though each Resource built through this constructor starts
        /// with the current local time.
        /// </summary>
        [Column(DbType="DateTime")]
        public DateTime? LastUpdate { get; set; }

        /// <summary>
        /// A BigInt stamp kept beside LastUpdate and left null unless set.
        /// </summary>
        [Column(DbType="BigInt")]
        public long? UpdateStamp { get; set; }

        [Column(DbType="NVarChar(MAX)", CanBeNull=true)]
        public string DisplayInfo { get; set; }

        /// <summary>
        /// Like Node.Tag, this XML column is never compared in the update's WHERE clause.
        /// </summary>
        [Column(DbType="Xml", CanBeNull=true, UpdateCheck=UpdateCheck.Never)]
        public XElement Tag { get; set; }

        /// <summary>
        /// Same pattern as Node.Job: the old job's Resources lose this row and the new job's gain
        /// it.
        /// </summary>
        [Association(Name="Job_Resource", Storage="_Job", ThisKey="JobID", OtherKey="JobID", IsForeignKey=true)]
        public Job Job
        {
            get { return this._Job.Entity; }
            set
            {
                Job previousValue = this._Job.Entity;
                if (((previousValue != value) || (this._Job.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        this._Job.Entity = null;
                        previousValue.Resources.Remove(this);
                    }
                    this._Job.Entity = value;
                    if ((value != null))
                    {
                        value.Resources.Add(this);
                        this._JobID = value.JobID;
                    }
                    else
                    {
                        this._JobID = default(int);
                    }
                }
            }
        }

        /// <summary>
        /// Joins NodeID to Node.ID. Assigning a node copies its key and adds this resource to the
        /// node's Resources.
        /// </summary>
        [Association(Name="Node_Resource", Storage="_Node", ThisKey="NodeID", OtherKey="ID", IsForeignKey=true)]
        public Node Node
        {
            get { return this._Node.Entity; }
            set
            {
                Node previousValue = this._Node.Entity;
                if (((previousValue != value) || (this._Node.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        this._Node.Entity = null;
                        previousValue.Resources.Remove(this);
                    }
                    this._Node.Entity = value;
                    if ((value != null))
                    {
                        // Adding to the node's set calls attach_Resources, which sets Node to this
                        // same node again and returns without change.
                        value.Resources.Add(this);
                        this._NodeID = value.ID;
                    }
                    else
                    {
                        this._NodeID = default(int);
                    }
                }
            }
        }

        /// <summary>
        /// The NodeResIn rows whose ResID is this resource.
        /// </summary>
        [Association(Name="Resource_NodeResIn", Storage="_NodeResIns", ThisKey="ID", OtherKey="ResID")]
        public EntitySet<NodeResIn> NodeResIns
        {
            get { return this._NodeResIns; }
            set { this._NodeResIns.Assign(value); }
        }

        /// <summary>
        /// The names cross over: Depend_Parents holds the Depend rows whose Destination is this
        /// resource, that is what it depends on. AddDependOn adds to this set.
        /// </summary>
        [Association(Name="Resource_Depend_Destination", Storage="_Depend_Parents", ThisKey="ID", OtherKey="Destination")]
        public EntitySet<Depend> Depend_Parents
        {
            get { return this._Depend_Parents; }
            set { this._Depend_Parents.Assign(value); }
        }

        /// <summary>
        /// Depend_Children holds the rows whose Source is this resource, the resources that depend
        /// on it.
        /// </summary>
        [Association(Name="Resource_Depend_Source", Storage="_Depend_Children", ThisKey="ID", OtherKey="Source")]
        public EntitySet<Depend> Depend_Children
        {
            get { return this._Depend_Children; }
            set { this._Depend_Children.Assign(value); }
        }

        private void attach_NodeResIns(NodeResIn entity)
        {
            entity.Resource = this;
        }

        private void detach_NodeResIns(NodeResIn entity)
        {
            entity.Resource = null;
        }

        /// <summary>
        /// A Depend added to Depend_Parents takes this resource as Resource_Child, so its
        /// Destination becomes this ID.
        /// </summary>
        private void attach_Depend_Parents(Depend entity)
        {
            entity.Resource_Child = this;
        }

        private void detach_Depend_Parents(Depend entity)
        {
            entity.Resource_Child = null;
        }

        /// <summary>
        /// A Depend added to Depend_Children takes this resource as Resource_Parent, so its Source
        /// becomes this ID.
        /// </summary>
        private void attach_Depend_Children(Depend entity)
        {
            entity.Resource_Parent = this;
        }

        private void detach_Depend_Children(Depend entity)
        {
            entity.Resource_Parent = null;
        }
    }

    [Table(Name="dbo.Depends")]
    public partial class Depend
    {
        /// <summary>
        /// Source and Destination hold resource key IDs. The EntityRefs hold the resources at
        /// either end.
        /// </summary>
        private int _Source;
        private int _Destination;
        private EntityRef<Resource> _Resource_Parent;
        private EntityRef<Resource> _Resource_Child;

        public Depend()
        {
            this._Resource_Parent = default(EntityRef<Resource>);
            this._Resource_Child = default(EntityRef<Resource>);
        }

        /// <summary>
        /// Source and Destination together form the key, so a given ordered pair of resources maps
        /// to one dependency row.
        /// </summary>
        [Column(Storage="_Source", DbType="Int NOT NULL", IsPrimaryKey=true)]
        public int Source
        {
            get { return this._Source; }
            set
            {
                if ((this._Source != value))
                {
                    // The key can change only while no source resource is loaded or assigned.
                    if (this._Resource_Parent.HasLoadedOrAssignedValue)
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    this._Source = value;
                }
            }
        }

        [Column(Storage="_Destination", DbType="Int NOT NULL", IsPrimaryKey=true)]
        public int Destination
        {
            get { return this._Destination; }
            set
            {
                if ((this._Destination != value))
                {
                    if (this._Resource_Child.HasLoadedOrAssignedValue)
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    this._Destination = value;
                }
            }
        }

        /// <summary>
        /// Nullable: a dependency may carry no stamp of its source.
        /// </summary>
        [Column(DbType="DateTime")]
        public DateTime? SourceStamp { get; set; }

        /// <summary>
        /// DeleteOnNull: clearing Resource_Parent, as detach_Depend_Children does, marks this
        /// Depend row for deletion on submit.
        /// </summary>
        [Association(Name="Resource_Depend_Source", Storage="_Resource_Parent", ThisKey="Source", OtherKey="ID", IsForeignKey=true, DeleteOnNull=true)]
        public Resource Resource_Parent
        {
            get { return this._Resource_Parent.Entity; }
            set
            {
                Resource previousValue = this._Resource_Parent.Entity;
                if (((previousValue != value) || (this._Resource_Parent.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        this._Resource_Parent.Entity = null;
                        previousValue.Depend_Children.Remove(this);
                    }
                    this._Resource_Parent.Entity = value;
                    if ((value != null))
                    {
                        value.Depend_Children.Add(this);
                        // Source takes the resource's ID at assignment, which is 0 while that
                        // resource is not yet inserted.
                        this._Source = value.ID;
                    }
                    else
                    {
                        this._Source = default(int);
                    }
                }
            }
        }

        /// <summary>
        /// Clearing Resource_Child, as detach_Depend_Parents does, likewise marks the row for
        /// deletion.
        /// </summary>
        [Association(Name="Resource_Depend_Destination", Storage="_Resource_Child", ThisKey="Destination", OtherKey="ID", IsForeignKey=true, DeleteOnNull=true)]
        public Resource Resource_Child
        {
            get { return this._Resource_Child.Entity; }
            set
            {
                Resource previousValue = this._Resource_Child.Entity;
                if (((previousValue != value) || (this._Resource_Child.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        this._Resource_Child.Entity = null;
                        previousValue.Depend_Parents.Remove(this);
                    }
                    this._Resource_Child.Entity = value;
                    if ((value != null))
                    {
                        value.Depend_Parents.Add(this);
                        // Destination takes the resource's key ID at the time of assignment.
                        this._Destination = value.ID;
                    }
                    else
                    {
                        this._Destination = default(int);
                    }
                }
            }
        }
    }

    [Table(Name="dbo.NodeResIn")]
    public partial class NodeResIn
    {
        /// <summary>
        /// NodeID and ResID hold the key IDs of the node and the resource this row links.
        /// </summary>
        private int _NodeID;
        private int _ResID;
        private EntityRef<Node> _Node;
        private EntityRef<Resource> _Resource;

        public NodeResIn()
        {
            this._Node = default(EntityRef<Node>);
            this._Resource = default(EntityRef<Resource>);
        }

        /// <summary>
        /// The mapping's key is ID alone, so unlike NodeChain and Depend it does not make a node
        /// and resource pair unique.
        /// </summary>
        [Column(AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
        public int ID { get; set; }

        [Column(Storage="_NodeID", DbType="Int NOT NULL")]
        public int NodeID
        {
            get { return this._NodeID; }
            set
            {
                // Same guard as the other keys: once Node is loaded or assigned, a different
                // NodeID throws.
                if ((this._NodeID != value))
                {
                    if (this._Node.HasLoadedOrAssignedValue)
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    this._NodeID = value;
                }
            }
        }

        [Column(Storage="_ResID", DbType="Int NOT NULL")]
        public int ResID
        {
            get { return this._ResID; }
            set
            {
                if ((this._ResID != value))
                {
                    if (this._Resource.HasLoadedOrAssignedValue)
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    this._ResID = value;
                }
            }
        }

        /// <summary>
        /// An int NOT NULL column, so a row that never sets it is stored with 0.
        /// </summary>
        [Column(DbType="Int NOT NULL")]
        public int Inx { get; set; }

        /// <summary>
        /// Nullable: a link may carry no stamp of its resource.
        /// </summary>
        [Column(DbType="DateTime")]
        public DateTime? ResStamp { get; set; }

        /// <summary>
        /// DeleteOnNull: clearing Node, as a node's detach_NodeResIns does, marks this link row for
        /// deletion.
        /// </summary>
        [Association(Name="Node_NodeResIn", Storage="_Node", ThisKey="NodeID", OtherKey="ID", IsForeignKey=true, DeleteOnNull=true)]
        public Node Node
        {
            get { return this._Node.Entity; }
            set
            {
                Node previousValue = this._Node.Entity;
                if (((previousValue != value) || (this._Node.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        this._Node.Entity = null;
                        previousValue.NodeResIns.Remove(this);
                    }
                    this._Node.Entity = value;
                    if ((value != null))
                    {
                        value.NodeResIns.Add(this);
                        this._NodeID = value.ID;
                    }
                    else
                    {
                        this._NodeID = default(int);
                    }
                }
            }
        }

        /// <summary>
        /// Clearing Resource likewise deletes the link on submit. Setting it adds the row to the
        /// resource's NodeResIns.
        /// </summary>
        [Association(Name="Resource_NodeResIn", Storage="_Resource", ThisKey="ResID", OtherKey="ID", IsForeignKey=true, DeleteOnNull=true)]
        public Resource Resource
        {
            get { return this._Resource.Entity; }
            set
            {
                Resource previousValue = this._Resource.Entity;
                if (((previousValue != value) || (this._Resource.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        this._Resource.Entity = null;
                        previousValue.NodeResIns.Remove(this);
                    }
                    this._Resource.Entity = value;
                    if ((value != null))
                    {
                        value.NodeResIns.Add(this);
                        this._ResID = value.ID;
                    }
                    else
                    {
                        this._ResID = default(int);
                    }
                }
            }
        }
    }

    [Table(Name="dbo.JTPs")]
    public partial class JTP
    {

        /// <summary>
        /// JTP has no associations of its own. Nodes refer to it one-way through Node.JTP.
        /// </summary>
        public JTP()
        {
        }

        /// <summary>
        /// The key the nodes' JtpID refers to, assigned by the database on insert.
        /// </summary>
        [Column(AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
        public int JTPID { get; set; }

        /// <summary>
        /// NOT NULL, so a name has to be set before the row is inserted.
        /// </summary>
        [Column(DbType="NVarChar(256) NOT NULL", CanBeNull=false)]
        public string JTPName { get; set; }

        [Column(DbType="TinyInt NOT NULL")]
        public byte JTPType { get; set; }

        [Column(DbType="NVarChar(64)", CanBeNull=true)]
        public string JTPVersion { get; set; }

        [Column(DbType="NVarChar(256)", CanBeNull=true)]
        public string MachineName { get; set; }

        [Column(DbType="UniqueIdentifier NOT NULL")]
        public Guid WorkCLSID { get; set; }

        [Column(DbType="UniqueIdentifier NOT NULL")]
        public Guid SetUpCLSID { get; set; }

        [Column(DbType="TinyInt NOT NULL")]
        public byte JTPStatus { get; set; }

        [Column(DbType="NVarChar(1024)", CanBeNull=true)]
        public string ErrDes { get; set; }

        [Column(DbType="NVarChar(256)", CanBeNull=true)]
        public string XMLName { get; set; }

        [Column(DbType="NVarChar(512)", CanBeNull=true)]
        public string XMLLoc { get; set; }

        [Column(DbType="NVarChar(1024)", CanBeNull=true)]
        public string UnitDes { get; set; }

        [Column(DbType="NVarChar(1024)", CanBeNull=true)]
        public string Users { get; set; }

        /// <summary>
        /// Both balance columns are nullable ints and stay null unless set.
        /// </summary>
        [Column(DbType="Int")]
        public int? usebalance { get; set; }

        [Column(DbType="Int")]
        public int? BalanceID { get; set; }
    }

    [Table(Name="dbo.Process")]
    public partial class Process
    {
        /// <summary>
        /// The Oper linked one-to-one to this process.
        /// </summary>
        private EntityRef<Oper> _Oper;

        public Process()
        {
            this._Oper = default(EntityRef<Oper>);
        }

        [Column(AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
        public int ProcessID { get; set; }

        [Column(DbType="Int NOT NULL")]
        public int JobID { get; set; }

        [Column(DbType="DateTime NOT NULL")]
        public DateTime SubmitTime { get; set; }

        [Column(DbType="DateTime")]
        public DateTime? EndTime { get; set; }

        [Column(DbType="TinyInt NOT NULL")]
        public byte Priority { get; set; }

        [Column(DbType="DateTime NOT NULL")]
        public DateTime UpdatePrioTime { get; set; }

        [Column(DbType="Int NOT NULL")]
        public int OpsCount { get; set; }

        [Column(DbType="TinyInt NOT NULL")]
        public byte CancelTag { get; set; }

        [Column(DbType="TinyInt NOT NULL")]
        public byte ErrorTag { get; set; }

        [Column(DbType="TinyInt NOT NULL")]
        public byte FinishTag { get; set; }

        [Column(DbType="Int NOT NULL")]
        public int Reserved { get; set; }

        [Column(DbType="Int NOT NULL")]
        public int FromWhich { get; set; }

        [Column(DbType="Int")]
        public int? ParentProcID { get; set; }

        /// <summary>
        /// IsForeignKey is false because the key lives on Oper.ProcessID. IsUnique makes this
        /// one-to-one, so a process holds at most one Oper.
        /// </summary>
        [Association(Name="Process_Oper", Storage="_Oper", ThisKey="ProcessID", OtherKey="ProcessID", IsUnique=true, IsForeignKey=false)]
        public Oper Oper
        {
            get { return this._Oper.Entity; }
            set
            {
                Oper previousValue = this._Oper.Entity;
                // Runs on a change or on the first assignment. Either way the reference then
                // counts as assigned.
                if (((previousValue != value) || (this._Oper.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        this._Oper.Entity = null;
                        // Detaches the old Oper by clearing its Process. That runs Oper's setter,
                        // which zeroes its ProcessID and finds this side already cleared.
                        previousValue.Process = null;
                    }
                    this._Oper.Entity = value;
                    if ((value != null))
                    {
                        // Sets the back reference. Oper's setter finds this process's Oper already
                        // set to it, stops there, and copies ProcessID into the Oper.
                        value.Process = this;
                    }
                }
            }
        }
    }

    [Table(Name="dbo.Oper")]
    public partial class Oper
    {
        /// <summary>
        /// Backs the ProcessID column. The association setter writes it directly.
        /// </summary>
        private int _ProcessID;
        private EntityRef<Process> _Process;

        public Oper()
        {
            this._Process = default(EntityRef<Process>);
        }

        /// <summary>
        /// Oper's own database key, separate from OperID and ProcessID.
        /// </summary>
        [Column(AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
        public int ID { get; set; }

        [Column(DbType="Int NOT NULL")]
        public int JobID { get; set; }

        [Column(Storage="_ProcessID", DbType="Int NOT NULL")]
        public int ProcessID
        {
            get { return this._ProcessID; }
            set
            {
                if ((this._ProcessID != value))
                {
                    // Once Process is loaded or assigned, a different ProcessID throws, so the key
                    // follows the assigned process only.
                    if (this._Process.HasLoadedOrAssignedValue)
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    this._ProcessID = value;
                }
            }
        }

        [Column(DbType="Int NOT NULL")]
        public int OperID { get; set; }

        [Column(DbType="Int NOT NULL")]
        public int JTPID { get; set; }

        [Column(DbType="DateTime NOT NULL")]
        public DateTime SubmitTime { get; set; }

        /// <summary>
        /// Char(64) is fixed-length, so a progress value read back is padded with spaces to 64
        /// characters.
        /// </summary>
        [Column(DbType="Char(64)", CanBeNull=true)]
        public string Progress { get; set; }

        [Column(DbType="TinyInt NOT NULL")]
        public byte Status { get; set; }

        [Column(DbType="TinyInt NOT NULL")]
        public byte Priority { get; set; }

        [Column(DbType="DateTime NOT NULL")]
        public DateTime UpdatePrioTime { get; set; }

        [Column(DbType="Int NOT NULL")]
        public int Reserved { get; set; }

        [Column(DbType="DateTime")]
        public DateTime? OverTime { get; set; }

        /// <summary>
        /// The foreign-key side of Process_Oper. ProcessID points at Process.ProcessID.
        /// </summary>
        [Association(Name="Process_Oper", Storage="_Process", ThisKey="ProcessID", OtherKey="ProcessID", IsForeignKey=true)]
        public Process Process
        {
            get { return this._Process.Entity; }
            set
            {
                Process previousValue = this._Process.Entity;
                if (((previousValue != value) || (this._Process.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        this._Process.Entity = null;
                        previousValue.Oper = null;
                    }
                    this._Process.Entity = value;
                    if ((value != null))
                    {
                        // Sets the Process's Oper to this one. That setter finds it already set
                        // through the EntityRef above and returns.
                        value.Oper = this;
                        this._ProcessID = value.ProcessID;
                    }
                    else
                    {
                        // Clearing Process leaves ProcessID at 0.
                        this._ProcessID = default(int);
                    }
                }
            }
        }
    }

    [Table(Name="dbo.Account")]
    public partial class Account
    {

        public Account()
        {
        }

        /// <summary>
        /// The database assigns the account key and copies it back on insert.
        /// </summary>
        [Column(AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
        public int UserID { get; set; }

        /// <summary>
        /// These NChar(256) columns are fixed-length, so values read back are padded with spaces.
        /// </summary>
        [Column(DbType="NChar(256) NOT NULL", CanBeNull=false)]
        public string UserName { get; set; }

        [Column(DbType="NChar(256) NOT NULL", CanBeNull=false)]
        public string UserPassword { get; set; }

        [Column(DbType="NChar(256) NOT NULL", CanBeNull=false)]
        public string UserRole { get; set; }

        [Column(DbType="DateTime NOT NULL")]
        public DateTime UserCreateTime { get; set; }

        /// <summary>
        /// Stored as TinyInt, so it reads as a byte rather than a bool.
        /// </summary>
        [Column(DbType="TinyInt NOT NULL")]
        public byte UserOnline { get; set; }

        [Column(DbType="NChar(512)", CanBeNull=true)]
        public string UserPermission { get; set; }
    }

    [Table(Name="dbo.Store")]
    public partial class Store
    {

        public Store()
        {
        }

        /// <summary>
        /// The database assigns the key. StoreResource.StoreID refers to it by value only, with no
        /// association mapped.
        /// </summary>
        [Column(AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
        public int StoreID { get; set; }

        [Column(DbType="Int NOT NULL")]
        public int JobID { get; set; }

        [Column(DbType="NVarChar(512)", CanBeNull=true)]
        public string Path { get; set; }

        [Column(DbType="NVarChar(256)", CanBeNull=true)]
        public string Name { get; set; }

        [Column(DbType="NVarChar(256)", CanBeNull=true)]
        public string Creator { get; set; }

        /// <summary>
        /// NOT NULL DateTime: the default value lies before the earliest SQL Server datetime, so it
        /// has to be set before insert.
        /// </summary>
        [Column(DbType="DateTime NOT NULL")]
        public DateTime CreateTime { get; set; }

        [Column(DbType="NVarChar(1024)", CanBeNull=true)]
        public string Description { get; set; }

        /// <summary>
        /// The column name is bracketed because Index is a reserved word in SQL.
        /// </summary>
        [Column(Name="[Index]", DbType="TinyInt NOT NULL")]
        public byte Index { get; set; }
    }

    [Table(Name="dbo.StoreResource")]
    public partial class StoreResource
    {

        public StoreResource()
        {
        }

        /// <summary>
        /// The key of a stored-resource row, assigned by the database on insert.
        /// </summary>
        [Column(AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
        public int StoreResourceID { get; set; }

        [Column(DbType="Int NOT NULL")]
        public int JobID { get; set; }

        /// <summary>
        /// JobID, StoreID and ResID are plain ints with no associations mapped, so LINQ to SQL
        /// keeps no links from them.
        /// </summary>
        [Column(DbType="Int NOT NULL")]
        public int StoreID { get; set; }

        [Column(DbType="Int NOT NULL")]
        public int ResID { get; set; }

        [Column(DbType="NVarChar(256)", CanBeNull=true)]
        public string StoredUser { get; set; }

        [Column(DbType="DateTime NOT NULL")]
        public DateTime StoredTime { get; set; }

        /// <summary>
        /// SmallInt maps to short, so the count is limited to the 16-bit signed range.
        /// </summary>
        [Column(DbType="SmallInt NOT NULL")]
        public short StoredCount { get; set; }
    }

    [Table(Name="dbo.Fonts")]
    public partial class DBFont
    {

        public DBFont()
        {
        }

        /// <summary>
        /// FontType and FontName together form the key. A name can appear once for each type.
        /// </summary>
        [Column(DbType="NChar(32) NOT NULL", IsPrimaryKey=true, CanBeNull=false)]
        public string FontType { get; set; }

        [Column(DbType="NVarChar(256) NOT NULL", IsPrimaryKey=true, CanBeNull=false)]
        public string FontName { get; set; }
    }
}
