using System;
using System.Data;
using System.Data.SqlClient;
using Xunit;

namespace Brabetra.Tests.SqlServer
{
    /// <summary>SqlClient against the SQL Server stand-in that .ci/run starts
    /// (scripts/start-sqlserver.sh: 127.0.0.1, port SQL_PORT or 1433, 006's schema).</summary>
    public class SqlServerTests
    {
        static SqlConnection Open()
        {
            var c = new SqlConnection("Data Source=127.0.0.1," + (Environment.GetEnvironmentVariable("SQL_PORT") ?? "1433")
                + ";Initial Catalog=Elecroc;User ID=sa;Password=sa;Encrypt=false;Pooling=false");
            c.Open();
            return c;
        }

        [Fact]
        public void BatchReadsTypedRowsWithTheServersTextForms()
        {
            using (var c = Open())
            {
                var cmd = new SqlCommand("SELECT UserID, UserName, UserOnline, UserCreateTime FROM dbo.Account WHERE UserID = 1", c);
                using (var r = cmd.ExecuteReader())
                {
                    Assert.True(r.Read());
                    Assert.Equal(1, r.GetInt32(0));
                    Assert.Equal("administrator", r.GetString(1).Trim());
                    Assert.Equal((byte)0, r.GetByte(2));
                    Assert.True(r.GetDateTime(3) > new DateTime(2000, 1, 1));
                    Assert.False(r.Read());
                }
                // Names compare without case unless the query asks for Chinese_PRC_CS_AS (login).
                Assert.Equal(1, (int)new SqlCommand("SELECT COUNT(*) FROM account WHERE UserName = N'ADMINISTRATOR'", c).ExecuteScalar());
                Assert.Null(new SqlCommand("SELECT TOP 1 UserID FROM account WHERE UserName collate Chinese_PRC_CS_AS = N'ADMINISTRATOR'", c).ExecuteScalar());
                // TOP in a subquery, no space before ORDER, ISNULL, CONVERT.
                Assert.Equal("administrators", new SqlCommand("SELECT RoleName FROM Role WHERE RoleID IN (SELECT TOP 1 RoleID FROM Role ORDER BY RoleID)order by RoleID", c).ExecuteScalar());
                Assert.Equal(7, (int)(long)new SqlCommand("SELECT CONVERT(bigint, ISNULL(NULL, 7))", c).ExecuteScalar());
            }
        }

        [Fact]
        public void ParametersRoundTripAndRollbackUndoesTheInsert()
        {
            using (var c = Open())
            {
                var created = new DateTime(2020, 5, 6, 7, 8, 9, 123);
                var guid = Guid.NewGuid();
                int id;
                using (var tx = c.BeginTransaction())
                {
                    var ins = new SqlCommand("INSERT INTO [dbo].[JTPs]([JTPName], [JTPType], [WorkCLSID], [ErrDes]) VALUES (@p0, @p1, @p2, @p3)\r\n\r\nSELECT CONVERT(Int,SCOPE_IDENTITY()) AS [value]", c, tx);
                    ins.Parameters.AddWithValue("@p0", "拼版");
                    ins.Parameters.Add("@p1", SqlDbType.TinyInt).Value = (byte)160;
                    ins.Parameters.AddWithValue("@p2", guid);
                    ins.Parameters.Add("@p3", SqlDbType.NText).Value = new string('e', 5000);
                    id = (int)ins.ExecuteScalar();

                    var sel = new SqlCommand("SELECT JTPName, JTPType, ErrDes, CONVERT(datetime, @when) FROM JTPs WHERE JTPID = @id AND WorkCLSID = @g", c, tx);
                    sel.Parameters.AddWithValue("@id", id);
                    sel.Parameters.AddWithValue("@g", guid);
                    sel.Parameters.AddWithValue("@when", created);
                    using (var r = sel.ExecuteReader())
                    {
                        Assert.True(r.Read());
                        Assert.Equal("拼版", r.GetString(0));
                        Assert.Equal((byte)160, r.GetByte(1));
                        Assert.Equal(5000, r.GetString(2).Length);
                        Assert.Equal(created, r.GetDateTime(3));
                    }
                    tx.Rollback();
                }
                var count = new SqlCommand("SELECT COUNT(*) FROM JTPs WHERE JTPID = " + id, c);
                Assert.Equal(0, (int)count.ExecuteScalar());
            }
        }

        [Fact]
        public void StoredProceduresSetOutputAndReturnValues()
        {
            using (var c = Open())
            using (var tx = c.BeginTransaction())
            {
                // As job.aspx sends it: the procedure named as the batch's first word.
                new SqlCommand("CreateJob 1,N'sql-test-job',001,N'c',N'b',N'k',N'cu','','1',N'administrator',1,0", c, tx).ExecuteNonQuery();
                int jobID = (int)new SqlCommand("SELECT jobid FROM jobs Where jobname = N'sql-test-job'", c, tx).ExecuteScalar();

                Func<int, int[]> delJob = id =>
                {
                    var cmd = new SqlCommand("DelJobInfo", c, tx) { CommandType = CommandType.StoredProcedure };
                    cmd.Parameters.AddWithValue("@nJobID", id);
                    var result = cmd.Parameters.Add("@nResult", SqlDbType.Int);
                    result.Direction = ParameterDirection.Output;
                    var ret = cmd.Parameters.Add("@RETURN_VALUE", SqlDbType.Int);
                    ret.Direction = ParameterDirection.ReturnValue;
                    cmd.ExecuteNonQuery();
                    return new[] { (int)result.Value, (int)ret.Value };
                };
                Assert.Equal(new[] { 0, 0 }, delJob(jobID));
                Assert.Equal(0, (int)new SqlCommand("SELECT COUNT(*) FROM Jobs WHERE JobID = " + jobID, c, tx).ExecuteScalar());
                Assert.Equal(new[] { 1, 1 }, delJob(jobID));

                // As LINQ to SQL calls a procedure: EXEC inside sp_executesql, OUTPUT into a parameter.
                var linq = new SqlCommand("EXEC @RETURN_VALUE = [dbo].[AddLackFont] @fonts = @p0, @nResult = @p1 OUTPUT", c, tx);
                linq.Parameters.AddWithValue("@p0", "SimSun|Arial|SimSun");
                var p1 = linq.Parameters.Add("@p1", SqlDbType.Int);
                p1.Direction = ParameterDirection.InputOutput;
                p1.Value = 5;
                var rv = linq.Parameters.Add("@RETURN_VALUE", SqlDbType.Int);
                rv.Direction = ParameterDirection.Output;
                linq.ExecuteNonQuery();
                Assert.Equal(0, (int)p1.Value);
                Assert.Equal(0, (int)rv.Value);
                Assert.Equal(2, (int)new SqlCommand("SELECT COUNT(*) FROM LackFonts WHERE LackFontName IN (N'SimSun', N'Arial')", c, tx).ExecuteScalar());
                tx.Rollback();
            }
        }

        [Fact]
        public void ErrorsComeBackAsSqlExceptionsAndTheConnectionGoesOn()
        {
            using (var c = Open())
            {
                var e = Assert.Throws<SqlException>(() => new SqlCommand("SELECT * FROM NoSuchTable", c).ExecuteReader().Dispose());
                Assert.Equal(208, e.Number);
                e = Assert.Throws<SqlException>(() => new SqlCommand("NoSuchProc 1", c).ExecuteNonQuery());
                Assert.Equal(2812, e.Number);
                e = Assert.Throws<SqlException>(() => new SqlCommand("DelJobInfo 1", c).ExecuteNonQuery());
                Assert.Equal(201, e.Number);
                Assert.Equal(1, (int)new SqlCommand("SELECT COUNT(*) FROM Account WHERE UserID = 1", c).ExecuteScalar());
            }
        }
    }
}
