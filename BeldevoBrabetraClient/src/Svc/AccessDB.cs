/*
 * Reads the "Elecroc" connection string from configuration and gives two ways into the database:
 * AccessDB runs SQL text that the caller supplies, and JTPClass reads rows of the JTPs table,
 * either one by ID or all of them ordered by JTPID. Both go through Common.DBConnectionString, so
 * a missing entry shows up as ConfigurationErrorsException when the first query is made. JTPClass
 * builds file paths from the row's XMLLoc and XMLName and from ElecrocSvc.Instance.ServerRoot.
 * JTPList loads the full list once and keeps it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

namespace Beldevo.Brabetra
{
    /// <summary>
    /// Settings the web service shares with the server's libraries.
    /// </summary>
    public static class Common
    {
        /// <summary>The connection string named "Elecroc" in web.config.</summary>
        public static string DBConnectionString
        {
            get
            {
                ConnectionStringSettings cs = ConfigurationManager.ConnectionStrings["Elecroc"];
                // The lookup runs on every access; a missing entry throws here rather than handing
                // a null string to SqlConnection.
                if (cs == null)
                    throw new ConfigurationErrorsException("No connection string \"Elecroc\" in the settings");
                return cs.ConnectionString;
            }
        }
    }
}

namespace Beldevo.Brabetra.DBSvc
{
    /// <summary>
    /// The server's database, reached through SqlClient. Each call opens its own connection.
    /// </summary>
    public class AccessDB
    {
        private readonly string _connectionString;

        private AccessDB(string connectionString)
        {
            _connectionString = connectionString;
        }

        public static AccessDB CreateInstance()
        {
            // The string is read once and kept for the life of this instance.
            return new AccessDB(Common.DBConnectionString);
        }

        /// <summary>A new connection to the database, not yet open.</summary>
        public IDbConnection Connection
        {
            // Each access makes a new connection, and the caller must open and dispose it.
            get { return new SqlConnection(_connectionString); }
        }

        public int Execute(string sql)
        {
            using (var conn = new SqlConnection(_connectionString))
            using (var cmd = new SqlCommand(sql, conn))
            {
                conn.Open();
                // Gives the row count that SQL Server reports, or -1 for statements that affect no
                // rows.
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Runs a statement that calls a procedure and returns nothing.</summary>
        public void ExecuteCall(string sql)
        {
            // The affected-row count from Execute is thrown away.
            Execute(sql);
        }

        public object ExecuteScalar(string sql)
        {
            using (var conn = new SqlConnection(_connectionString))
            using (var cmd = new SqlCommand(sql, conn))
            {
                conn.Open();
                // Gives the first column of the first row: null when there are no rows, DBNull
                // when that value is NULL.
                return cmd.ExecuteScalar();
            }
        }

        public void FillDataSet(DataSet ds, string table, string sql)
        {
            using (var conn = new SqlConnection(_connectionString))
            using (var adapter = new SqlDataAdapter(sql, conn))
            {
                // Fill opens and closes a closed connection itself, so no Open call is needed; the
                // rows go into the named table, which Fill creates if it is absent.
                adapter.Fill(ds, table);
            }
        }
    }

    /// <summary>
    /// A JTP (job ticket processor) of the server, a row of the table JTPs.
    /// </summary>
    public class JTPClass
    {
        /// <summary>
        /// Both queries select this same list, so Load finds every column by name.
        /// </summary>
        private const string Columns = "JTPID, JTPName, JTPType, JTPStatus, XMLLoc, XMLName, MachineName, JTPVersion, usebalance, BalanceID";

        public JTPClass(int jtpID)
        {
            using (var conn = new SqlConnection(Common.DBConnectionString))
            using (var cmd = new SqlCommand("SELECT " + Columns + " FROM JTPs WHERE JTPID = @JTPID", conn))
            {
                cmd.Parameters.AddWithValue("@JTPID", jtpID);
                conn.Open();
                using (IDataReader r = cmd.ExecuteReader())
                {
                    // An unknown ID throws what ExceptionBase.Instance builds with code -1; it
                    // never returns an empty object.
                    if (!r.Read())
                        throw ExceptionBase.Instance(-1, "No JTP " + jtpID);
                    Load(r);
                }
            }
        }

        /// <summary>
        /// Used by LoadAll, once for each row; the reader must already be on a row.
        /// </summary>
        private JTPClass(IDataRecord r)
        {
            Load(r);
        }

        private void Load(IDataRecord r)
        {
            // JTPID and JTPType are converted directly, so they are assumed non-NULL; Status,
            // usebalance and BalanceID turn NULL into 0.
            JtpID = Convert.ToInt32(r["JTPID"]);
            Name = Text(r["JTPName"]);
            JtpType = Convert.ToInt32(r["JTPType"]);
            Status = r["JTPStatus"] is DBNull ? 0 : Convert.ToInt32(r["JTPStatus"]);
            XmlLoc = Text(r["XMLLoc"]);
            XmlName = Text(r["XMLName"]);
            MachineName = Text(r["MachineName"]);
            Version = Text(r["JTPVersion"]);
            useBlance = r["usebalance"] is DBNull ? 0 : Convert.ToInt32(r["usebalance"]);
            BlanceID = r["BalanceID"] is DBNull ? 0 : Convert.ToInt32(r["BalanceID"]);
        }

        private static string Text(object o)
        {
            // NULL becomes "" and trailing spaces are trimmed, which fixed-width char columns add:
            // "C:\Jtp\   " gives "C:\Jtp\".
            return o is DBNull ? "" : o.ToString().TrimEnd();
        }

        internal static JTPClass[] LoadAll()
        {
            var list = new List<JTPClass>();
            using (var conn = new SqlConnection(Common.DBConnectionString))
            using (var cmd = new SqlCommand("SELECT " + Columns + " FROM JTPs ORDER BY JTPID", conn))
            {
                conn.Open();
                using (IDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                        list.Add(new JTPClass(r));
                }
            }
            // The array is in JTPID order.
            return list.ToArray();
        }

        public int JtpID { get; private set; }
        public string Name { get; private set; }
        public int JtpType { get; private set; }
        public int Status { get; private set; }
        public string MachineName { get; private set; }
        public string Version { get; private set; }
        public int BlanceID { get; private set; }
        public int useBlance { get; private set; }

        private string XmlLoc { get; set; }
        private string XmlName { get; set; }

        /// <summary>The JTP's default parameter file: XMLLoc followed by XMLName.</summary>
        public string XmlPathName
        {
            // Plain concatenation, so XMLLoc must end in a separator: "C:\Jtp\" + "Cut.xml" gives
            // "C:\Jtp\Cut.xml".
            get { return XmlLoc + XmlName; }
        }

        /// <summary>The JTP's property file, beside its parameter file.</summary>
        public string PropertyXmlPathName
        {
            // Swaps the extension for a suffix: XMLName "Cut.xml" gives "C:\Jtp\Cut_Property.xml".
            get { return XmlLoc + Path.GetFileNameWithoutExtension(XmlName) + "_Property.xml"; }
        }

        /// <summary>The folder of the JTP's parameter templates, under the server's Template folder.</summary>
        public string TPLDirPathName
        {
            // The folder name is the ID in decimal, so JtpID 12 gives ServerRoot\Template\12.
            get { return ElecrocSvc.Instance.ServerRoot + @"\Template\" + JtpID; }
        }

        /// <summary>The names of the files in the template folder, without their extensions.</summary>
        public IEnumerable<string> GetTPLNameList()
        {
            var dir = new DirectoryInfo(TPLDirPathName);
            // A missing folder gives an empty list, not an exception.
            if (!dir.Exists)
                return new string[0];
            // Extensions are stripped, so "A.xml" and "A.tpl" both appear as "A".
            return dir.GetFiles().Select(f => Path.GetFileNameWithoutExtension(f.Name)).ToArray();
        }
    }

    /// <summary>
    /// The server's JTPs.
    /// </summary>
    public class JTPList
    {
        private JTPClass[] _list;

        public JTPClass[] List
        {
            get
            {
                // The list is loaded on first access and kept for this instance's life, so JTPs
                // added later are seen only through a new JTPList.
                if (_list == null)
                    _list = JTPClass.LoadAll();
                return _list;
            }
        }

        public bool isExist(int jtpID)
        {
            // Loads the list first if it has not been loaded yet.
            return List.Any(j => j.JtpID == jtpID);
        }
    }
}
