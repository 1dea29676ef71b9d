/*
 * Maps the badge database for LINQ to SQL. The context exposes one Table<T> per mapped class, and
 * each class names its table and columns through attributes. Queries on these tables are turned
 * into SQL against the connection or connection string given to a constructor.
 */
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace Beldevo.Brabetra.DB
{
    /// <summary>
    /// The LINQ to SQL context of the badge database: users, their badges and the badges' use.
    /// </summary>
    [Database(Name = "Badge")]
    public partial class BadgeDBDataContext : DataContext
    {
        /// <summary>
        /// One mapping source shared by every instance, so all contexts build their model from the
        /// same attributes.
        /// </summary>
        private static MappingSource mappingSource = new AttributeMappingSource();

        public BadgeDBDataContext(string connection)
            : base(connection, mappingSource)
        {
        }

        public BadgeDBDataContext(IDbConnection connection)
            : base(connection, mappingSource)
        {
        }

        public Table<Users> Users { get { return this.GetTable<Users>(); } }
        public Table<Badges> Badges { get { return this.GetTable<Badges>(); } }
        public Table<BadgeUseRecords> BadgeUseRecords { get { return this.GetTable<BadgeUseRecords>(); } }
        public Table<BadgeUserRelation> BadgeUserRelation { get { return this.GetTable<BadgeUserRelation>(); } }
    }

    [Table(Name = "dbo.Users")]
    public partial class Users
    {
        /// <summary>
        /// Name is the mapping's only key column, so LINQ to SQL identifies a tracked user and
        /// targets updates and deletes by its name.
        /// </summary>
        [Column(DbType = "NVarChar(64) NOT NULL", CanBeNull = false, IsPrimaryKey = true)]
        public string Name { get; set; }

        [Column(DbType = "Int NOT NULL")]
        public int Type { get; set; }
    }

    [Table(Name = "dbo.Badges")]
    public partial class Badges
    {
        [Column(DbType = "Int NOT NULL", IsPrimaryKey = true)]
        public int ID { get; set; }
    }

    [Table(Name = "dbo.BadgeUseRecords")]
    public partial class BadgeUseRecords
    {
        [Column(DbType = "Int NOT NULL")]
        public int SID { get; set; }
    }

    [Table(Name = "dbo.BadgeUserRelation")]
    public partial class BadgeUserRelation
    {
        [Column(DbType = "Int NOT NULL")]
        public int UserID { get; set; }
    }
}
