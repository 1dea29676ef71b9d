/*
 * Maps the Brabetra database for LINQ to SQL and wraps its stored procedures as methods. Each
 * wrapper passes its own MethodInfo and its arguments to ExecuteMethodCall, which reads the
 * Function and Parameter attributes to build the procedure call. After the call, the wrapper
 * copies each output parameter back into its ref argument. It finds that parameter by its position
 * in the method's parameter list, counting from 0, and then returns the procedure's return value.
 * A partial Resource class adds a helper that creates Depend rows through the association, so the
 * entity model fills in their keys.
 */
using System;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Reflection;

namespace Beldevo.Brabetra.DB
{
    /// <summary>
    /// The LINQ to SQL context of the Brabetra database (SQL Server through SqlClient): its tables
    /// and the stored procedures the wrappers call. The output parameters of a procedure come back
    /// through its ref arguments.
    /// </summary>
    [Database(Name = "Brabetra")]
    public partial class ElecrocDataContext : DataContext
    {
        /// <summary>
        /// Static and shared, so every context built from either constructor maps the same
        /// attributes the same way.
        /// </summary>
        private static MappingSource mappingSource = new AttributeMappingSource();

        /// <summary>
        /// The string form lets the context open and own its connection. The IDbConnection form
        /// runs on a connection the caller supplies.
        /// </summary>
        public ElecrocDataContext(string connection)
            : base(connection, mappingSource)
        {
        }

        public ElecrocDataContext(IDbConnection connection)
            : base(connection, mappingSource)
        {
        }

        /// <summary>
        /// Each property returns this context's table of that entity. Inserts, deletes and changes
        /// made through it are tracked by this context until SubmitChanges.
        /// </summary>
        public Table<Job> Jobs { get { return this.GetTable<Job>(); } }
        public Table<Node> Nodes { get { return this.GetTable<Node>(); } }
        public Table<NodeChain> NodeChains { get { return this.GetTable<NodeChain>(); } }
        public Table<Resource> Resources { get { return this.GetTable<Resource>(); } }
        public Table<Depend> Depends { get { return this.GetTable<Depend>(); } }
        public Table<NodeResIn> NodeResIns { get { return this.GetTable<NodeResIn>(); } }
        public Table<JTP> JTPs { get { return this.GetTable<JTP>(); } }
        public Table<Process> Processes { get { return this.GetTable<Process>(); } }
        public Table<Oper> Opers { get { return this.GetTable<Oper>(); } }
        public Table<Account> Accounts { get { return this.GetTable<Account>(); } }
        public Table<Store> Stores { get { return this.GetTable<Store>(); } }
        public Table<StoreResource> StoreResources { get { return this.GetTable<StoreResource>(); } }
        public Table<DBFont> DBFonts { get { return this.GetTable<DBFont>(); } }

        /// <summary>
        /// Deletes the processes older than days; returns the highest expired process ID.
        /// </summary>
        [Function(Name = "dbo.ClearDB")]
        public int ClearDB([Parameter(Name = "days", DbType = "Int")] int? days, [Parameter(Name = "procIDMax", DbType = "Int")] ref int? expiredProcIDMax, [Parameter(Name = "nResult", DbType = "Int")] ref int? retVal)
        {
            // GetCurrentMethod has to run inside the wrapper itself, so the Function and Parameter
            // attributes read are those of ClearDB. The arguments follow the order of its
            // parameters.
            IExecuteResult result = this.ExecuteMethodCall(this, (MethodInfo)MethodInfo.GetCurrentMethod(), days, expiredProcIDMax, retVal);
            // The indexes follow the parameter list with days at 0. So procIDMax is 1 and nResult
            // is 2.
            expiredProcIDMax = (int?)result.GetParameterValue(1);
            retVal = (int?)result.GetParameterValue(2);
            // The return value is unboxed to int. This is the procedure's own return code and is
            // separate from the nResult output.
            return (int)result.ReturnValue;
        }

        /// <summary>
        /// Deletes a job with its nodes, resources and processes.
        /// </summary>
        [Function(Name = "dbo.DelJobInfo")]
        public int DelJobInfo([Parameter(Name = "nJobID", DbType = "Int")] int? jobID, [Parameter(Name = "nResult", DbType = "Int")] ref int? retVal)
        {
            // jobID is parameter 0, so the nResult output is read back from index 1.
            IExecuteResult result = this.ExecuteMethodCall(this, (MethodInfo)MethodInfo.GetCurrentMethod(), jobID, retVal);
            retVal = (int?)result.GetParameterValue(1);
            return (int)result.ReturnValue;
        }

        [Function(Name = "dbo.AddFont")]
        public int AddFont([Parameter(Name = "JTPID", DbType = "Int")] int? jTPID, [Parameter(Name = "fonts", DbType = "NVarChar(MAX)")] string fonts, [Parameter(Name = "nResult", DbType = "Int")] ref int? retVal)
        {
            // The fonts go to the procedure as one NVarChar(MAX) string. nResult follows JTPID and
            // fonts, so it is read from index 2.
            IExecuteResult result = this.ExecuteMethodCall(this, (MethodInfo)MethodInfo.GetCurrentMethod(), jTPID, fonts, retVal);
            retVal = (int?)result.GetParameterValue(2);
            return (int)result.ReturnValue;
        }

        [Function(Name = "dbo.DelFont")]
        public int DelFont([Parameter(Name = "JTPID", DbType = "Int")] int? jTPID, [Parameter(Name = "fonts", DbType = "NVarChar(MAX)")] string fonts, [Parameter(Name = "nResult", DbType = "Int")] ref int? retVal)
        {
            // Same shape as AddFont: JTPID at 0, fonts at 1, and the nResult output at 2.
            IExecuteResult result = this.ExecuteMethodCall(this, (MethodInfo)MethodInfo.GetCurrentMethod(), jTPID, fonts, retVal);
            retVal = (int?)result.GetParameterValue(2);
            return (int)result.ReturnValue;
        }

        [Function(Name = "dbo.AddLackFont")]
        public int AddLackFont([Parameter(Name = "fonts", DbType = "NVarChar(MAX)")] string fonts, [Parameter(Name = "nResult", DbType = "Int")] ref int? retVal)
        {
            // Only fonts comes before nResult, so the output is read from index 1.
            IExecuteResult result = this.ExecuteMethodCall(this, (MethodInfo)MethodInfo.GetCurrentMethod(), fonts, retVal);
            retVal = (int?)result.GetParameterValue(1);
            return (int)result.ReturnValue;
        }

        [Function(Name = "dbo.ResetFont")]
        public int ResetFont([Parameter(Name = "nResult", DbType = "Int")] ref int? retVal)
        {
            // The only parameter is the output, so it is read from index 0.
            IExecuteResult result = this.ExecuteMethodCall(this, (MethodInfo)MethodInfo.GetCurrentMethod(), retVal);
            retVal = (int?)result.GetParameterValue(0);
            return (int)result.ReturnValue;
        }

        /// <summary>
        /// Moves a JTP to a new ID; retVal is 0 on success.
        /// </summary>
        [Function(Name = "dbo.ModifyExistJTPID")]
        public int ModifyExistJTPID([Parameter(Name = "dwJTPID", DbType = "Int")] int? jTPID, [Parameter(Name = "dwNewJTPID", DbType = "Int")] int? newJTPID, [Parameter(Name = "nRst", DbType = "Int")] ref int? retVal)
        {
            // dwJTPID and dwNewJTPID take indexes 0 and 1, so the nRst output is read from index
            // 2.
            IExecuteResult result = this.ExecuteMethodCall(this, (MethodInfo)MethodInfo.GetCurrentMethod(), jTPID, newJTPID, retVal);
            retVal = (int?)result.GetParameterValue(2);
            return (int)result.ReturnValue;
        }

        /// <summary>
        /// Writes an operation's log line (RunInfo).
        /// </summary>
        [Function(Name = "dbo.ReportOpInfo")]
        public int ReportOpInfo([Parameter(Name = "jobID", DbType = "Int")] int? jobID, [Parameter(Name = "procID", DbType = "Int")] int? processID, [Parameter(Name = "JTPID", DbType = "Int")] int? jTPID, [Parameter(Name = "modName", DbType = "Char(16)")] string modName, [Parameter(Name = "severity", DbType = "TinyInt")] byte? severity, [Parameter(Name = "info", DbType = "NChar(256)")] string info)
        {
            // No output parameters, so only the return value is read. modName and info are sent as
            // the fixed-length Char(16) and NChar(256) types the attributes declare.
            IExecuteResult result = this.ExecuteMethodCall(this, (MethodInfo)MethodInfo.GetCurrentMethod(), jobID, processID, jTPID, modName, severity, info);
            return (int)result.ReturnValue;
        }

        /// <summary>
        /// Writes an operation's progress (Oper.Progress).
        /// </summary>
        [Function(Name = "dbo.ReportPrg")]
        public int ReportPrg([Parameter(Name = "procID", DbType = "Int")] int? processID, [Parameter(Name = "operID", DbType = "Int")] int? operID, [Parameter(Name = "JTPID", DbType = "Int")] int? jTPID, [Parameter(Name = "prg", DbType = "Char(64)")] string progress, [Parameter(Name = "opN", DbType = "Int")] ref int? retVal)
        {
            // Five parameters with opN last, so the output is read from index 4. The progress text
            // goes as Char(64), the same type as the Oper.Progress column.
            IExecuteResult result = this.ExecuteMethodCall(this, (MethodInfo)MethodInfo.GetCurrentMethod(), processID, operID, jTPID, progress, retVal);
            retVal = (int?)result.GetParameterValue(4);
            return (int)result.ReturnValue;
        }
    }

    public partial class Resource
    {
        /// <summary>
        /// Adds a new dependency of this resource (its Destination) and returns it for the caller to
        /// set its Source.
        /// </summary>
        public Depend AddDependOn()
        {
            // The new Depend starts with no source or destination. Source is left for the caller
            // to set through Resource_Parent or the Source key.
            var dep = new Depend();
            // Adding to Depend_Parents runs attach_Depend_Parents, which sets the Depend's
            // Resource_Child to this resource. That setter copies this resource's ID into
            // Destination at this moment.
            this.Depend_Parents.Add(dep);
            // The same Depend object that now sits in Depend_Parents is returned, so anything the
            // caller sets on it is seen through this resource as well.
            return dep;
        }
    }
}
