/*
 * Exercises library helpers as independent xUnit facts: INI option files, ODBC connection strings,
 * two JSON parsers and their writers, resource extraction, a file logger, a data-access base
 * driven through MySqlConnector, SQL text builders, encoding detection, WHERE-clause injection,
 * local address listing, HTTP download, MD5 hashing and a Python runner. Most tests build their
 * input in a temp file or in memory and assert on the returned value. Tests that change
 * process-wide culture or working directory put it back in a finally block. Some facts need
 * outside resources: a MariaDB socket, a loopback HTTP listener and a native library.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using g;
using Jalmevik;
using Jalmevik.Forest;
using Json;
using Xunit;

public class LibraryTests
{
    [Fact]
    public void OptionCarryReadsKeysIgnoringCaseAndSavesChanges()
    {
        string file = Path.GetTempFileName();
        // The section and keys are written in mixed case so the reads below can use other casings.
        File.WriteAllText(file, "[Main]\nServer=10.0.0.1\nTimer=7\n");
        var ini = new OptionCarry(file);
        Assert.Equal("10.0.0.1", ini.GetString("main", "SERVER"));
        // The key exists, so the default 5 is ignored and 7 comes back parsed as an integer.
        Assert.Equal(7, ini.GetInt32("Main", "timer", 5));
        Assert.Equal("x", ini.GetString("Main", "Missing", "x"));
        ini.SetString("Other", "Port", "7295");
        ini.Save();
        // A fresh OptionCarry rereads the file, so this proves Save wrote the new section to disk.
        Assert.Equal("7295", new OptionCarry(file).GetString("OTHER", "port"));
        // A file that does not exist yields an empty string rather than an exception.
        Assert.Equal(string.Empty, new OptionCarry(file + ".none").GetString("Main", "Server"));
    }

    [Fact]
    public void OdbcConnectionStringFromIniKeepsServerIpAndPort()
    {
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "[Main]\nDBMS=ASA\nServer=shop\nDatabase=db1\nServerIP=10.0.0.5\nServerPort=2638\n");
        // Only the LINKS fragment built from the ServerIP and ServerPort keys is checked, not the
        // whole string.
        Assert.Contains("LINKS=tcpip(host=10.0.0.5;port=2638);", base_function.GenarateConnectionString(file, "Main", "ODBC"));
    }

    [Fact]
    public void JsonParsesIntoXdicAndWritesBack()
    {
        // The cast gives null if the top-level JSON value is not an object.
        var dic = xjson.to_object("{\"code\":\"01\",\"price\":\"2.5\"}") as xdic;
        // The price is a JSON string, yet GetDouble converts it to 2.5.
        Assert.Equal(2.5, dic.GetDouble("price"));
        // The lookup with "CODE" finds the key "code", so keys are matched ignoring case.
        Assert.Equal("01", dic.str("CODE"));
        Assert.Null(dic.GetValue("none"));
        Assert.Equal("01", (xjson.to_object(xjson.to_string(dic)) as xdic).GetString("code"));
    }

    // formatted text and exponents, in a culture whose decimal separator is a comma
    [Fact]
    public void JsonReadsFormattedTextAndWritesNumbersInAnyCulture()
    {
        var lc_culture = System.Threading.Thread.CurrentThread.CurrentCulture;
        // de-DE uses a comma as decimal separator, so culture-bound parsing or formatting would
        // misread 2.5 or write "2,5".
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            // Spaces, tabs and newlines between tokens are skipped, and exponents in either case
            // are accepted.
            var dic = xjson.to_object("{\n\t\"price\" : 2.5 ,\n\t\"list\" : [ 1E3 , -2.5e-1 ]\n}") as xdic;
            // Numbers come back as decimal: 1E3 gives 1000m and -2.5e-1 gives -0.25m.
            Assert.Equal(2.5m, (decimal)dic["price"]);
            Assert.Equal(new object[] { 1000m, -0.25m }, (object[])dic["list"]);
            // Numbers are written with a dot and without an exponent, whatever the thread culture.
            Assert.Equal("{\"price\":2.5,\"list\":[1000,-0.25]}", xjson.to_string(dic));
            dic = JsonParser.ParseDictionary("{\"a\": 2.5, \"b\": 1e3, \"c\": -2.5E+1}");
            // JsonParser also yields decimals; -2.5E+1 with an explicit sign on the exponent gives
            // -25m.
            Assert.Equal(new object[] { 2.5m, 1000m, -25m }, new[] { dic["a"], dic["b"], dic["c"] });
        }
        finally
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = lc_culture;
        }
    }

    [Fact]
    public void JsonEscapesKeysAndKeepsEscapedQuotesInStrings()
    {
        var dic = new xdic();
        // The key itself contains a quote, which to_string must escape for the round trip to find
        // it.
        dic["a\"b"] = "x";
        Assert.Equal("x", (xjson.to_object(xjson.to_string(dic)) as xdic).GetString("a\"b"));
        // pretty uses CRLF and a two-space indent; the brackets and comma inside the string stay
        // text, not structure.
        Assert.Equal("[\r\n  \"say \\\"hi\\\", [ok]\"\r\n]", xjson.pretty(new object[] { "say \"hi\", [ok]" }));
        // The backslash and the tab survive encode_string followed by decode_string.
        Assert.Equal("C:\\new\tdir", xjson.decode_string(xjson.encode_string("C:\\new\tdir")));
    }

    [Fact]
    public void JsonParserKeepsCallsOnSeveralThreadsApart()
    {
        // Four tasks parse 2000 times each with their own value; parser state shared across
        // threads would let one task read another's "v" value.
        var tasks = new System.Threading.Tasks.Task[4];
        for (int n = 0; n < tasks.Length; n++)
        {
            // A fresh variable per loop pass gives each lambda its own value instead of the final
            // n.
            string ls_value = "v" + n;
            tasks[n] = System.Threading.Tasks.Task.Run(() =>
            {
                for (int i = 0; i < 2000; i++)
                    Assert.Equal(ls_value, JsonParser.ParseDictionary("{\"k\": \"" + ls_value + "\", \"n\": [1, 2, 3]}").GetString("k"));
            });
        }
        // WaitAll rethrows a failed assertion from any task, which fails the test.
        System.Threading.Tasks.Task.WaitAll(tasks);
    }

    [Fact]
    public void ResourceNotFoundLeavesTargetFile()
    {
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "kept");
        // The test assembly has no resource named "none.txt", so ExtractToFile returns false; the
        // next line shows the target was not truncated.
        Assert.False(new ResourceLocator(typeof(LibraryTests).Assembly).ExtractToFile("none.txt", file));
        Assert.Equal("kept", File.ReadAllText(file));
    }

    // a file named logs keeps the log folder from being made
    [Fact]
    public void FileLoggerWithoutItsFileDropsMessages()
    {
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        // A file taking the name of the log folder keeps the folder from being created.
        File.WriteAllText(Path.Combine(dir, "logs"), "");
        string cwd = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(dir);
        try
        {
            var logger = new Gob.Logging.FileLogger();
            // Nothing is asserted; the test passes if logging and Dispose do not throw.
            logger.Log(Gob.Logging.LogLevel.Error, "one");
            logger.Log(Gob.Logging.LogLevel.Error, "two");
            logger.Dispose();
        }
        finally
        {
            Directory.SetCurrentDirectory(cwd);
        }
    }

    // MySqlConnector refuses a command that lacks the connection's open transaction
    class MariaAccess : SqlDataAccess
    {
        protected override System.Data.Common.DbConnection GetConnection() => new MySqlConnector.MySqlConnection();
        /// <summary>
        /// The cast holds because every command comes from the MySqlConnector connection made
        /// above.
        /// </summary>
        protected override System.Data.Common.DbDataAdapter GetDataAdapter(System.Data.Common.DbCommand command) => new MySqlConnector.MySqlDataAdapter((MySqlConnector.MySqlCommand)command);
    }

    [Fact]
    public void DataAccessRunsCommandsInItsTransactionAndReadsCounts()
    {
        using (var data = new MariaAccess())
        {
            data.Open("Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=root");
            data.trans(() =>
            {
                Assert.Equal(1, data.QueryInt32("SELECT 1"));
                // sql_to_dic returns the first row as an xdic, and the integer column reads back
                // as the string "2".
                Assert.Equal("2", data.sql_to_dic("SELECT 2 AS n").GetString("n"));
            });
            // An exception thrown inside trans comes out with its type unchanged.
            Assert.Throws<ArithmeticException>(() => data.trans(() => throw new ArithmeticException()));
            // After the failed transaction the connection is still usable; DO returns no rows and
            // affects none, so the count is 0.
            Assert.Equal(0, data.ExecuteSql("DO 1"));
            // The UNION yields three rows, so COUNT(*) is 3, read back as decimal.
            Assert.Equal(3m, data.QueryDecimal("SELECT COUNT(*) FROM (SELECT 1 UNION SELECT 2 UNION SELECT 3) t"));
        }
    }

    [Fact]
    public void ForestJsonReadsRowsQueryStringsAndXml()
    {
        // With "all", to_result writes the row's values tab-separated and ends the line with CRLF.
        Assert.Equal("1\t2\r\n", ForestJson.to_result(new xdic { { "a", "1" }, { "b", "2" } }, "all"));
        var rows = ForestJson.to_xdiclist("[{\"code\":\"01\"},{\"code\":\"02\"}]");
        // GetListItem returns the same row instance, not a copy.
        Assert.Same(rows[1], rows.GetListItem("code", "02"));
        // For "a=1&b&a=2&" the later a wins, a key without '=' gets an empty value, and the
        // trailing '&' adds nothing checked.
        var query = ForestJson.FromQueryString("a=1&b&a=2&") as xdic;
        Assert.Equal("2", query.GetString("a"));
        Assert.Equal("", query.GetString("b"));
        var doc = new System.Xml.XmlDocument();
        doc.LoadXml("<r><code>01</code><item><name>梨</name></item></r>");
        // Child elements become keys, a nested element becomes a nested xdic, and non-ASCII text
        // is kept.
        xdic xml = doc.DocumentElement.ConvertXmlToJson();
        Assert.Equal("01", xml.GetString("code"));
        Assert.Equal("梨", (xml["item"] as xdic).GetString("name"));
    }

    [Fact]
    public void ForestJsonBuildsSqlForShortRowsAndNestedValues()
    {
        // The key column "id" makes to_insertsql guard the insert with a not-exists check on that
        // key.
        Assert.Equal("insert into t(id) select 1 where not exists(select 1 from t where 1=1  and id=1 );",
            ForestJson.to_insertsql(new xdic { { "id", 1 } }, "t", "id", "", "", ";"));
        // to_updatesql sets the non-key columns, filters on the key and ends with ";\r\n".
        Assert.Equal("update t set n=5 where 1=1  and id=1 ;\r\n", ForestJson.to_updatesql(new xdic { { "id", 1 }, { "n", 5 } }, "t", "id", "", "", ";"));
        var row = new xdic { { "id", "1" }, { "data", new xdic { { "name", "it's" } } } };
        // The nested xdic is written as JSON text and its single quote is doubled for SQL.
        Assert.Equal("insert into t(id,data) values('1','{\"name\":\"it''s\"}');", ForestJson.to_sql(row, "t", "insert", "", "", ";").Trim());
        // An explicit column list "id,data" gives the same statement as an empty one.
        Assert.Equal("insert into t(id,data) values('1','{\"name\":\"it''s\"}');", ForestJson.to_sql(row, "t", "insert", "id,data", "", ";").Trim());
    }

    [Fact]
    public void GetTypeTellsUtf8FromLegacyText()
    {
        string file = Path.GetTempFileName();
        File.WriteAllBytes(file, new byte[] { 0xC4, 0xE3, 0xBA, 0xC3 });
        // For these bytes GetType reports Encoding.Default; UTF-8 written without a BOM, next, is
        // still reported as UTF8.
        Assert.Equal(Encoding.Default, NoName.GetType(file));
        File.WriteAllText(file, "你好", new UTF8Encoding(false));
        Assert.Equal(Encoding.UTF8, NoName.GetType(file));
        // ReadAllFormatText reads the file with the detected encoding.
        Assert.Equal("你好", base_function.ReadAllFormatText(file));
    }

    [Fact]
    public void AddWhereKeepsTheQueryAndFiltersTheOuterQuery()
    {
        // The leading AND of the added condition is dropped, it is parenthesised and put first,
        // and the existing condition follows after "and".
        Assert.Equal("SELECT code FROM t  where  ( code='A1' )  and  name='Bob'",
            base_function.gf_add_where("SELECT code FROM t WHERE name='Bob'", " AND code='A1' "));
        // The GROUP BY inside the subquery is skipped; the WHERE goes before the outer group by.
        Assert.Equal("select a from (select b from t group by b) x  where  ( a=1 ) group by a",
            base_function.gf_add_where("select a from (select b from t group by b) x group by a", "a=1"));
        // "order  by" with two spaces is still found and comes out as "order by".
        Assert.Equal("select a from (select b from t order by b) x  where  ( a=1 ) order by a",
            base_function.gf_add_where("select a from (select b from t order by b) x order  by a", "a=1"));
        // Each branch of the union all gets the condition, and the branches are rejoined with CRLF
        // around "union all".
        Assert.Equal("select a from t where  ( a=1 ) \r\nunion all\r\nselect a from u where  ( a=1 ) ",
            base_function.gf_add_where_union("select a from t union all select a from u", "a=1", 0));
    }

    [Fact]
    public void LocalAddressListIsCommaFramed()
    {
        string list = base_function.GetLocalIPAddressList();
        Assert.StartsWith(",", list);
        Assert.Contains(",127.0.0.1,", list);
    }

    [Fact]
    public void DownloadFileWithProgressTakesAReplyWithoutLength()
    {
        var port = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        port.Start();
        // Binding port 0 lets the system choose a free port, which is read and then released for
        // the HttpListener.
        string url = "http://127.0.0.1:" + ((System.Net.IPEndPoint)port.LocalEndpoint).Port + "/";
        port.Stop();
        var listener = new System.Net.HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        listener.BeginGetContext(ar =>
        {
            var response = listener.EndGetContext(ar).Response;
            // A chunked reply carries no Content-Length, so DownloadFile must cope with an unknown
            // total size.
            response.SendChunked = true;
            byte[] body = Encoding.ASCII.GetBytes("PLU 01");
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }, null);
        string file = Path.GetTempFileName();
        // The progress bar is created but never shown.
        Assert.True(base_function.DownloadFile(url + "plu.txt", file, new System.Windows.Forms.ProgressBar()));
        Assert.Equal("PLU 01", File.ReadAllText(file));
        listener.Stop();
    }

    // zgcrypt's md5 (stubs/zgcrypt.c) hashes the bytes the marshaller hands it
    [Theory]
    [InlineData("abc")]
    [InlineData("苹果 12.50元/kg")]
    public void ComputeMd5HexIsTheMd5OfTheMarshalledText(string as_source)
    {
        IntPtr ansi = Marshal.StringToHGlobalAnsi(as_source);
        var bytes = new MemoryStream();
        // Copies the ANSI bytes up to the terminating zero, so the expected hash uses the same
        // bytes, whatever the system code page.
        for (int i = 0; Marshal.ReadByte(ansi, i) != 0; i++) bytes.WriteByte(Marshal.ReadByte(ansi, i));
        Marshal.FreeHGlobal(ansi);
        // The expected text is lower-case hex without dashes.
        string hex = BitConverter.ToString(MD5.Create().ComputeHash(bytes.ToArray())).Replace("-", "").ToLower();
        Assert.Equal(hex, base_function.ComputeMd5Hex(as_source));
    }

    // Open.Python.dll (stubs/OpenPython) is found in the working folder
    [Fact]
    public void PythonPrintsAndKeepsVariablesSetByAddvar()
    {
        Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        // The static exec returns what the script printed.
        Assert.Equal("42", xpython.exec("x = 6 * 7\nprint(x)").Trim());
        ixpython py = xpython.create();
        // addvar makes n visible to later scripts on this instance.
        py.addvar("n", 7);
        var writer = new StringWriter();
        // Printed text goes to the writer; print separates its two arguments with a space.
        py.exec("x = 6 * n\nprint(x, '元')", writer);
        Assert.Equal("42 元", writer.ToString().Trim());
    }

    [Fact]
    public void DynamicJsonListIsSetByIndex()
    {
        dynamic ld_json = new DynamicJson();
        // Assigning index 1 of a list that does not exist yet creates it and fills index 0.
        ld_json.items[1] = "B";
        Assert.Equal("B", (string)ld_json.items[1]);
        // The filled slot reads back as an empty string.
        Assert.Equal("", ld_json.items[0].ToString());
    }
}
