/*
 * Opens and returns a SqlConnection built from the shared DBConnectionString; the caller owns it
 * and must dispose it.
 */
using System.Data;
using System.Data.SqlClient;

namespace Beldevo.Brabetra.Client.Common
{
    public class DBConfig
    {
        public static IDbConnection OpenConnection()
        {
            var connstr = Beldevo.Brabetra.Common.DBConnectionString;
            var conn = new SqlConnection(connstr);
            conn.Open();
            return conn;
        }
    }
}
