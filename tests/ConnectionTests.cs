/*
 * Integration tests for two database clients. SQLDbConnection talks directly to the machine's
 * MariaDB, and HttpConnection talks to the ForestServer.exe process that ForestServerFixture
 * launches under mono. The fixture seeds conn_forest and conn_forest2 as root over the Unix
 * socket, picks a port, starts the server with conn_forest as its default database and polls until
 * it answers. xUnit builds the fixture once and shares it across every test in ConnectionTests, so
 * tests that add rows to goods delete them again. The SQLDbConnection tests make their own user,
 * database conn_sqldb and tables, and rebuild rows_f through OpenSqlDb each time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using g;
using Jalmevik.Forest;
using MySqlConnector;
using Xunit;

// Starts the Forest app-server stand-in (stubs/ForestServer) on a free port, default database conn_forest.
public class ForestServerFixture : IDisposable
{
    /// <summary>
    /// Loopback port the server process listens on, set once in the constructor and read by every
    /// test that connects.
    /// </summary>
    public int Port;
    Process server;

    /// <summary>
    /// Runs a batch as root over the local socket with no default database, so each statement must
    /// qualify its tables or create its own database first. A failure throws straight into the
    /// caller and fails the fixture or test.
    /// </summary>
    public static void RootExecute(string sql)
    {
        using (var conn = new MySqlConnection("Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=root"))
        {
            conn.Open();
            new MySqlCommand(sql, conn).ExecuteNonQuery();
        }
    }

    public ForestServerFixture()
    {
        // Recreates goods on every run so tests start from the same two rows. Row 02 has a null
        // moditime, which the GetSQLResult test expects as an empty last field. conn_forest2 gets
        // no table; it only shows which database a connection selected.
        RootExecute(@"create database if not exists conn_forest; create database if not exists conn_forest2;
            drop table if exists conn_forest.goods; drop table if exists conn_forest2.goods;
            create table conn_forest.goods(code varchar(10) primary key, name varchar(20), price decimal(10,2), moditime datetime);
            insert into conn_forest.goods values('01','Apple, red',2.50,'2024-05-06 07:08:09'),('02','梨',3.00,null);");
        // Binding to port 0 lets the OS choose a free port, and the listener is stopped at once so
        // the server process can take it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ForestServer.exe");
        // The server receives the port and the default database as its two command-line arguments.
        server = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {Port} conn_forest") { UseShellExecute = false });
        // Polls up to 50 times at 200 ms, about 10 seconds, for the server to accept. This loop
        // never throws, so a server that never comes up shows only as connection failures in the
        // tests.
        for (int i = 0; i < 50 && !new HttpConnection().Connect("127.0.0.1", Port); i++) Thread.Sleep(200);
    }

    public void Dispose()
    {
        // Runs when xUnit disposes the class fixture after the last test of ConnectionTests.
        server.Kill();
    }
}

public class ConnectionTests : IClassFixture<ForestServerFixture>
{
    readonly ForestServerFixture fixture;

    public ConnectionTests(ForestServerFixture fixture)
    {
        this.fixture = fixture;
    }

    /// <summary>
    /// Gives each test its own connected HttpConnection, or fails the test with that connection's
    /// ErrorMessage.
    /// </summary>
    HttpConnection Connected()
    {
        var hc = new HttpConnection();
        // This call passes host and port as one "host:port" string, while the fixture uses the
        // two-argument overload.
        Assert.True(hc.Connect("127.0.0.1:" + fixture.Port), hc.ErrorMessage);
        return hc;
    }

    [Fact]
    public void SqlDbConnectionOpensMariaDbAndRunsScripts()
    {
        ForestServerFixture.RootExecute(@"create database if not exists conn_sqldb;
            create or replace user 'conn_user'@'localhost' identified by 'conn_pass';
            create or replace user 'conn_user'@'127.0.0.1' identified by 'conn_pass';
            grant all on conn_sqldb.* to 'conn_user'@'localhost'; grant all on conn_sqldb.* to 'conn_user'@'127.0.0.1';");
        var sqlca = new SQLDbConnection();
        sqlca.DBMS = "MariaDB";
        sqlca.ConnectionType = "OLEDB";
        sqlca.ServerIP = "127.0.0.1";
        sqlca.ServerName = "127.0.0.1";
        sqlca.Database = "conn_sqldb";
        sqlca.Logid = "conn_user";
        sqlca.LogPass = "conn_pass";
        sqlca.Open();
        sqlca.Execute("drop table if exists t;\r\ncreate table t(id int primary key);");
        Assert.True(sqlca.ExistsTable("t"));
        Assert.False(sqlca.ExistsTable("none"));
        // The second insert repeats key 1, so the transaction must throw, and the check on the
        // next line shows the first insert was rolled back too.
        Assert.ThrowsAny<Exception>(() => sqlca.ExecuteTransaction("insert into t values(1); insert into t values(1);"));
        Assert.False(sqlca.Exists("select 1 from t"));
        // With distinct keys both inserts commit together.
        sqlca.ExecuteTransaction("insert into t values(1); insert into t values(2);");
        Assert.True(sqlca.Exists("select 1 from t where id=2"));
        sqlca.Close();
    }

    static SQLDbConnection OpenSqlDb()
    {
        ForestServerFixture.RootExecute(@"create database if not exists conn_sqldb;
            create or replace user 'conn_user'@'127.0.0.1' identified by 'conn_pass'; grant all on conn_sqldb.* to 'conn_user'@'127.0.0.1';");
        var sqlca = new SQLDbConnection { DBMS = "MariaDB", ServerName = "127.0.0.1", Database = "conn_sqldb", Logid = "conn_user", LogPass = "conn_pass" };
        sqlca.Open();
        // One Execute call carries several statements separated by a semicolon and CRLF.
        sqlca.Execute("drop table if exists rows_f;\r\ncreate table rows_f(code varchar(10) primary key, name varchar(40), price decimal(10,2));");
        sqlca.Execute("insert into rows_f values('01','Bob''s',1.00),('02','Pear',2.00)");
        return sqlca;
    }

    [Fact]
    public void SqlDbConnectionRunsBracesAndRollsBackFailedImports()
    {
        var sqlca = OpenSqlDb();
        // A value holding braces and double quotes must pass through Execute unchanged, which the
        // Exists on the same literal confirms.
        sqlca.Execute("update rows_f set name='{\"a\":1}' where code='02'");
        Assert.True(sqlca.Exists("select 1 from rows_f where name='{\"a\":1}'"));
        var table = new System.Data.DataTable();
        table.Columns.Add("code");
        table.Columns.Add("name");
        // Row 03 is new but 01 already exists, so the import fails on the primary key, and Exists
        // then shows that 03 was not kept either.
        table.Rows.Add("03", "Plum");
        table.Rows.Add("01", "Apple");
        Assert.ThrowsAny<Exception>(() => sqlca.DataReaderInsertToTable(table.CreateDataReader(), "rows_f"));
        Assert.False(sqlca.Exists("select 1 from rows_f where code='03'"));
        string file = Path.GetTempFileName();
        // Two statements on separate lines without semicolons; the second repeats key 01, so the
        // whole file must fail and leave 04 absent.
        File.WriteAllText(file, "insert into rows_f(code) values('04')\ninsert into rows_f(code) values('01')\n");
        Assert.ThrowsAny<Exception>(() => sqlca.ExecuteSQLFile(file));
        Assert.False(sqlca.Exists("select 1 from rows_f where code='04'"));
        sqlca.Close();
    }

    [Fact]
    public void SqlDbConnectionExportsAndImportsTextAndBuildsSql()
    {
        var sqlca = OpenSqlDb();
        string text;
        // The withheader format is tab-separated with a header row and a newline after every row,
        // and price keeps the two decimals of decimal(10,2).
        using (var dr = sqlca.GetReader("select code,name,price from rows_f where code='01'"))
            text = sqlca.ConvertToText(dr, "withheader");
        Assert.Equal("code\tname\tprice\n01\tBob's\t1.00\n", text);
        string file = Path.GetTempFileName();
        // The first script rewrites row 01 with price 1.50, keyed on code. The second, given no
        // key column, must still leave the new row 03 in the table. The checks after it confirm
        // both changes and that 02 is untouched.
        File.WriteAllText(file, sqlca.TextGenerateSQL(text.Replace("1.00", "1.50"), "rows_f", "update", "code")
            + sqlca.TextGenerateSQL("code\tname\tprice\n03\tPlum\t3.00\n", "rows_f", "update"));
        Assert.True(sqlca.ExecuteSQLFile(file));
        Assert.True(sqlca.Exists("select 1 from rows_f where code='01' and name='Bob''s' and price=1.50"));
        Assert.True(sqlca.Exists("select 1 from rows_f where code='02'"));
        Assert.True(sqlca.Exists("select 1 from rows_f where code='03'"));
        string ls_sql;
        using (var dr = sqlca.GetReader("select code,'Ann' as name from rows_f where code='02'"))
            ls_sql = sqlca.DataReaderToUpdateSQL(dr, "rows_f", "CODE");
        sqlca.Execute(ls_sql);
        Assert.True(sqlca.Exists("select 1 from rows_f where code='02' and name='Ann'"));
        // Keywords come back in lower case while the quoted literal, doubled quote included, is
        // left as it was.
        Assert.Equal("insert into rows_f(code,name) values('04','Bob''s Apple')",
            sqlca.FormatSQLSyntax("INSERT INTO rows_f(code,name) VALUES('04','Bob''s Apple')", "MariaDB"));
        sqlca.Execute("drop table if exists commodity;\r\ncreate table commodity(corpid varchar(10), code varchar(10), spell varchar(20), name varchar(40));\r\n"
            + "drop table if exists comm_barcode;\r\ncreate table comm_barcode(corpid varchar(10), code varchar(10), barcode varchar(20));\r\n"
            + "insert into commodity values('C1','01','PG','Apple');");
        // The clause built for zz is appended after where 1=1 and must match nothing, since the
        // single commodity row holds no zz.
        Assert.False(sqlca.Exists("select 1 from commodity where 1=1" + sqlca.GetQuickQueryString("commodity", "zz")));
        // Drops the tables this test made so conn_sqldb does not carry them into later runs.
        sqlca.Execute("drop table commodity;\r\ndrop table comm_barcode;\r\ndrop table rows_f;");
        sqlca.Close();
    }

    [Fact]
    public void GetSQLJSonAndGetSQLResultReturnRows()
    {
        var hc = Connected();
        // Column lookups by NAME and by price show that xdic reads ignore case, and the second row
        // checks that non-ASCII text survives the trip.
        var rows = hc.GetSQLJSon("select code,name,price,moditime from goods order by code") as List<xdic>;
        Assert.Equal(2, rows.Count);
        Assert.Equal("梨", rows[1].GetString("NAME"));
        Assert.Equal(2.5m, rows[0].GetDecimal("price"));
        // Fields are comma-separated, rows end with CRLF, a field containing a comma is quoted,
        // and the null moditime of row 02 becomes an empty last field with no line break after it.
        Assert.Equal("01,\"Apple, red\",2.50,2024-05-06 07:08:09\r\n02,梨,3.00,",
            hc.GetSQLResult("select code,name,price,moditime from goods order by code"));
        // IsCompleted is 1 after a successful call; the failing-SQL test checks the opposite.
        Assert.Equal(1, hc.IsCompleted);
    }

    [Fact]
    public void ExecuteSQLTransactionCommitsAllOrNothing()
    {
        var hc = Connected();
        // Row 01 exists, so the second insert fails. The method returns false, ErrorMessage names
        // the duplicate, and a count of 0 for 03 shows the first insert was undone.
        Assert.False(hc.ExecuteSQLTransaction("insert into goods(code) values('03');\r\ninsert into goods(code) values('01');"));
        Assert.Contains("Duplicate", hc.ErrorMessage);
        Assert.Equal("0", hc.GetSQLString("select count(*) from goods where code='03'"));
        Assert.True(hc.ExecuteSQLTransaction("insert into goods(code) values('03');\r\ninsert into goods(code) values('04');"));
        Assert.Equal("2", hc.GetSQLString("select count(*) from goods where code in ('03','04')"));
        // Puts goods back to rows 01 and 02 for the other tests sharing the fixture.
        Assert.True(hc.ExecuteSQLTransaction("delete from goods where code in ('03','04');"));
    }

    [Fact]
    public void FailingSqlIsReportedThroughErrorMessageAndIsCompleted()
    {
        var hc = Connected();
        // A failing query returns an empty string rather than throwing, and only IsCompleted and
        // ErrorMessage report the failure.
        Assert.Equal(string.Empty, hc.GetSQLResult("select * from no_such_table"));
        Assert.NotEqual(1, hc.IsCompleted);
        Assert.Contains("no_such_table", hc.ErrorMessage);
        Assert.Empty(hc.GetSQLJSon("select * from no_such_table") as List<xdic>);
        // An unknown service function returns null and is named in ErrorMessage.
        Assert.Null(hc.ServiceInvoke("NoSuchFunction", null));
        Assert.Contains("NoSuchFunction", hc.ErrorMessage);
        // A later successful call resets ErrorMessage to empty, so it always describes the last
        // call.
        Assert.Equal("01", hc.GetSQLString("select code from goods where code='01'"));
        Assert.Equal(string.Empty, hc.ErrorMessage);
    }

    [Fact]
    public void OpenReadsServerPortAndDatabaseFromIni()
    {
        string ini = Path.GetTempFileName();
        // Main points at port 1, where nothing listens, and Remote at the running server. Open
        // picks the section by name and switches to the given database, which select database()
        // confirms.
        File.WriteAllText(ini, $"[Main]\nServer=127.0.0.1\nPort=1\n[Remote]\nServer=127.0.0.1\nPort={fixture.Port}\n");
        IForestConnection sqlra = new HttpConnection();
        sqlra.Open(ini, "Remote", "conn_forest2");
        Assert.True(sqlra.IsConnected, sqlra.ErrorMessage);
        Assert.Equal("conn_forest2", sqlra.GetSQLResult("select database()"));
        IForestConnection sqlca = new HttpConnection();
        sqlca.Open(ini, "Main", "conn_forest2");
        // Opening through Main must leave IsConnected false instead of throwing.
        Assert.False(sqlca.IsConnected);
    }
}
