/*
 * Integration tests that build a MariaDB store through the mysql command-line client, start
 * ForestServer.exe under mono on a free loopback port, and drive the scale window and the
 * DigiTraffic dialog against it. SolriViaStore is an xUnit class fixture: its constructor loads
 * schema and seed rows, points SMSCALEAPI_DIR at a temporary directory and waits for the server's
 * first output line, and Dispose kills the server. Each test calls Start or DigiSend, then checks
 * grid rows, the files written under Dir, text-box messages and database rows. Because every test
 * shares one store, tests that change shared state (the MAC_CTRL row, SMSCALEAPI_DIR) restore it
 * in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using g;
using Jalmevik;
using Jalmevik.Forest;
using Jalmevik.Forest.solriVia;
using Sybase.DataWindow;
using Xunit;

/// <summary>
/// A MariaDB store (databases solri_main, unpointx, dbsolri01, from lorlaVia's schema files) behind
/// the Forest app-server stand-in on a free port, with two 寺冈 scales on 127.0.0.2 and 127.0.0.3.
/// </summary>
public class SolriViaStore : IDisposable
{
    public readonly string Port;
    /// <summary>
    /// The GUID in "N" format gives 32 hex digits without hyphens, so each fixture gets its own
    /// directory.
    /// </summary>
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "solri-" + Guid.NewGuid().ToString("N"));
    private readonly Process server;

    public SolriViaStore()
    {
        string schema = Path.Combine(Root, "lorlaVia", "SQL", "MariaDB");
        // Holds every public table script joined together, reused for both solri_main and
        // dbsolri01.
        string ls_public = Schema(schema, "public");
        // Dropping and recreating both databases lets a rerun start empty; unpointx is only
        // created if missing, and the replace into below keeps its single CORPID row from
        // duplicating.
        Mysql("drop database if exists solri_main; drop database if exists dbsolri01; create database solri_main; create database dbsolri01; create database if not exists unpointx;");
        Mysql("use solri_main;" + ls_public);
        Mysql("use unpointx;" + File.ReadAllText(Path.Combine(schema, "public", "table", "system_config.sql"))
            + "replace into system_config(corpid,code,message) values('SYSTEM','CORPID','solri01');");
        // Seeds three scales, two under serverid s01 and one under s02. The tests rely on this
        // split: the grid shows 2 rows, and scale 3 keeps its 2020-01-01 lastdate after a
        // transfer.
        Mysql("use dbsolri01;" + ls_public + Schema(schema, "db500001") + @"
            insert into system_config(corpid,code,status,message) values('solri01','ScalePriceColumn',1,'price'),('solri01','hjtm_fs',1,'PLU');
            insert into sh_scale(code,name,type,ipaddress,serverid,moresort,state,lastdate) values
                ('1','秤一','寺冈','127.0.0.2','s01','','正常','2020-01-01'),('2','秤二','寺冈','127.0.0.3','s01','','正常','2020-01-01'),
                ('3','秤三','寺冈','127.0.0.4','s02','','正常','2020-01-01');
            insert into sys_depart(corpid,organ,code,name,nature,state) values('solri01','s01','d1','生鲜','M1','正常');
            insert into commodity(corpid,code,name,jjfs,price,memprice,keepday,state,sort) values
                ('solri01','2301','苹果',0,12.50,12.00,7,'正常','01'),('solri01','2302','香蕉',0,8.70,6.50,5,'正常','01');
            insert into sell_data(corpid,organ,depart,code,price,memprice,state) values('solri01','s01','d1','2301',12.50,12.00,'正常'),('solri01','s01','d1','2302',8.70,6.50,'正常');
            insert into sh_tld(code,plu,zh,bqh) values('2301',101,3,17),('2302',102,3,17);");
        Directory.CreateDirectory(Dir);
        Environment.SetEnvironmentVariable("SMSCALEAPI_DIR", Dir);
        // Port 0 makes the OS pick a free port; the listener is stopped so the server can bind
        // that number.
        System.Net.Sockets.TcpListener free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        free.Start();
        Port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port.ToString();
        free.Stop();
        // The server gets the port and solri_main as its two arguments.
        server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ForestServer.exe") + "\" " + Port + " solri_main") { UseShellExecute = false, RedirectStandardOutput = true });
        // Blocks until the server writes its first line, so the constructor returns only after
        // that output.
        server.StandardOutput.ReadLine();
    }

    static string Root
    {
        get
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "lorlaVia"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }
    }

    static string Schema(string schema, string db)
    {
        string sql = string.Empty;
        // A newline after each script keeps the last statement of one file from running into the
        // next.
        foreach (string file in Directory.GetFiles(Path.Combine(schema, db, "table"), "*.sql")) sql += File.ReadAllText(file) + "\n";
        return sql;
    }

    public static string Mysql(string sql)
    {
        // -N drops column headers and -B gives plain batch output, so a count query returns just
        // "2".
        Process p = Process.Start(new ProcessStartInfo("mysql", "--default-character-set=utf8mb4 -N -B") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
        p.StandardInput.Write(sql);
        // Closing stdin ends the script so mysql can exit.
        p.StandardInput.Close();
        // Output is read to the end before WaitForExit, so a full pipe cannot stall the child.
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        Assert.Equal(0, p.ExitCode);
        return output.Trim();
    }

    /// <summary>
    /// Opens w_scale as the program does, with solriVia.ini pointing at the stand-in; its Load fills the grid.
    /// </summary>
    public w_scale Start()
    {
        string ini = Path.Combine(Dir, "solriVia.ini");
        // Organ s01 selects the two s01 scales.
        File.WriteAllText(ini, "[Main]\nServer=127.0.0.1\nPort=" + Port + "\nOrgan=s01\nTimer=0\n");
        // Program.Options is static and is replaced on every Start.
        Program.Options = new OptionCarry(ini);
        w_scale w = new w_scale();
        // Show raises Load, which fills the grid.
        w.Show();
        return w;
    }

    public void Dispose()
    {
        server.Kill();
    }
}

/// <summary>
/// IClassFixture gives every test in this class the same store instance.
/// </summary>
public class SolriViaTests : IClassFixture<SolriViaStore>
{
    private readonly SolriViaStore store;

    public SolriViaTests(SolriViaStore store)
    {
        this.store = store;
    }

    [Fact]
    public void StartUpFillsTheScaleGridFromTheStore()
    {
        w_scale w = store.Start();
        Assert.Equal("s01", w.OrganCode);
        Assert.Equal("solri01", w.corpid);
        // Only the two s01 scales are loaded; the s02 scale is left out.
        Assert.Equal(2, w.dw_1.RowCount);
        Assert.Equal("秤二", w.dw_1.GetItemString(w.dw_1.FindRow("ipaddress='127.0.0.3'", 1, w.dw_1.RowCount), "name"));
        w.Hide();
    }

    [Fact]
    public void StartUpRefusesAnUnlicensedComputerWhileMacControlIsOn()
    {
        int li_closed = 0;
        SolriViaStore.Mysql("insert into solri_main.system_config(corpid,code,status) values('solri01','MAC_CTRL',1);");
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
        // Runs on the UI thread every 200 ms, closing any open form whose type is MessageBoxForm
        // and counting it.
        timer.Tick += (s, e) =>
        {
            foreach (Form f in new List<Form>(Application.OpenForms.Cast<Form>()))
                if (f.GetType().Name == "MessageBoxForm") { f.Close(); li_closed++; }
        };
        timer.Start();
        try
        {
            // A Load that throws reaches Application.ThreadException, as under Application.Run.
            Exception err = null;
            ThreadExceptionEventHandler handler = (s, e) => err = e.Exception;
            // The handler is attached only around Start, so the exception is captured from the
            // Load run by Show.
            Application.ThreadException += handler;
            w_scale w = store.Start();
            Application.ThreadException -= handler;
            w.Hide();
            Assert.IsType<WarningException>(err);
            Assert.Equal("未注册的计算机!", err.Message);
            Assert.Equal(string.Empty, w.corpid);
            // Exactly one message box must have been shown and closed.
            Assert.Equal(1, li_closed);
        }
        finally
        {
            timer.Stop();
            // Removing the row keeps MAC_CTRL off for the other tests sharing the store.
            SolriViaStore.Mysql("delete from solri_main.system_config where code='MAC_CTRL';");
        }
    }

    [Fact]
    public void TransferToTeraokaScalesSendsThePluLinesAndWritesLastdate()
    {
        w_scale w = store.Start();
        // The private click handler is called through reflection with null sender and event args.
        typeof(w_scale).GetMethod("cmdStart_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w, new object[] { null, null });
        w.Hide();
        foreach (string ip in new[] { "127.0.0.2", "127.0.0.3" })
        {
            string[] lines = File.ReadAllLines(Path.Combine(store.Dir, "SMScale_" + ip + ".plu"));
            // Prices appear in hundredths (12.50 → 1250, 8.70 → 870), followed by keepday 7 or 5
            // and bqh 17 from the seed rows.
            Assert.Equal(new[] { "101,1250,0,1,7,17,0001010000,苹果", "102,870,0,1,5,17,0001020000,香蕉" }, lines);
        }
        Assert.Contains("1:传送成功!", w.textBox1.Text);
        Assert.Contains("2:传送成功!", w.textBox1.Text);
        // The appended "\n" on both sides makes the comparison line-shaped; both s01 scales must
        // have a newer lastdate.
        Assert.Equal("2\n", SolriViaStore.Mysql("select count(*) from dbsolri01.sh_scale where lastdate>'2020-01-01' and serverid='s01';") + "\n");
        Assert.Equal("2020-01-01 00:00:00", SolriViaStore.Mysql("select lastdate from dbsolri01.sh_scale where code='3';"));
    }

    // DigiTraffic's dialog as objtraffic_sg shows it; returns DigiResult.txt. as_dir is where the scales keep what they get.
    string DigiSend(string as_ips, string as_lines, string as_dir = null, Action<DigiTraffic.MainFrm> close = null)
    {
        string ls_file = Path.Combine(store.Dir, "digi_plu.txt");
        File.WriteAllText(ls_file, as_lines);
        // File.Delete does not throw on a missing file; removing it makes the read below reflect
        // only this run. The path is relative to the current directory.
        File.Delete("DigiResult.txt");
        // A nonexistent as_dir is used to make the send fail; finally restores the store's
        // directory.
        Environment.SetEnvironmentVariable("SMSCALEAPI_DIR", as_dir ?? store.Dir);
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
        try
        {
            using (DigiTraffic.MainFrm frm = new DigiTraffic.MainFrm { is_ipaddress = as_ips, filename = ls_file })
            {
                // Every 50 ms the optional callback gets the open form, so a test can close it
                // mid-send.
                timer.Tick += (s, e) => close?.Invoke(frm);
                timer.Start();
                // ShowDialog runs its own message loop, which is what lets the timer tick.
                Assert.Equal(DialogResult.OK, frm.ShowDialog());
                // The sending thread must finish within 5 seconds of the dialog closing.
                Assert.True(frm.th1.Join(5000));
            }
        }
        finally
        {
            timer.Stop();
            Environment.SetEnvironmentVariable("SMSCALEAPI_DIR", store.Dir);
        }
        return File.ReadAllText("DigiResult.txt");
    }

    [Fact]
    public void DigiDialogFailsAScaleThatGetsABadLineAndStopsAfterTheScaleWhenClosed()
    {
        string ls_line = "101,0001010000,1,12.50,12.00,0,7,0,0.000,0,0,0,苹果,17\r\n";
        // A price that is not a number, or a scale that does not acknowledge the PLU, fails that scale
        Assert.StartsWith("127.0.0.5->False:", DigiSend("127.0.0.5", ls_line + "102,0001020000,1,8.7O,6.50,0,5,0,0.000,0,0,0,香蕉,17\r\n"));
        // The scale file keeps only the good line before the bad price "8.7O".
        Assert.Equal(new[] { "101,1250,0,1,7,17,0001010000,苹果" }, File.ReadAllLines(Path.Combine(store.Dir, "SMScale_127.0.0.5.plu")));
        Assert.Equal("127.0.0.6->False:SendLabelPLU:-1", DigiSend("127.0.0.6", ls_line, Path.Combine(store.Dir, "missing")));
        // Closed while the first scale is sent, the dialog ends after that scale, with its status label set on the UI thread
        int li_thread = 0;
        // 2000 lines make the first send long enough for the callback to see progress text before
        // it finishes.
        string ls_result = DigiSend("127.0.0.7,127.0.0.8", string.Concat(Enumerable.Repeat(ls_line, 2000)), null, frm =>
        {
            Label label = (Label)typeof(DigiTraffic.MainFrm).GetField("lbStatus", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frm);
            // li_thread gates the close to one time: it waits until the first row's status column
            // shows " / " progress, then sets -1.
            if (li_thread != 0 || !frm.listView1.Items[0].SubItems[2].Text.Contains(" / ")) return;
            li_thread = -1;
            // Records which thread changes the label after the close.
            label.TextChanged += (s, e) => li_thread = Thread.CurrentThread.ManagedThreadId;
            frm.Close();
        });
        Assert.Equal("127.0.0.7->OK!", ls_result);
        Assert.Equal(2000, File.ReadAllLines(Path.Combine(store.Dir, "SMScale_127.0.0.7.plu")).Length);
        // The second scale is never sent to after the close.
        Assert.False(File.Exists(Path.Combine(store.Dir, "SMScale_127.0.0.8.plu")));
        // The label must have changed on the test's own thread, which runs the dialog's message
        // loop.
        Assert.Equal(Thread.CurrentThread.ManagedThreadId, li_thread);
    }

    [Fact]
    public void ScaleGridImportsCsvAndFindsRows()
    {
        var dw = new n_dwobject();
        dw.DataWindowObject = "dw_sh_scale";
        Assert.StartsWith("select code,name,type,ipaddress,lastdate", dw.Describe("DataWindow.Table.Select"));
        // The quoted field keeps its comma, and the empty last field of row 1 leaves netstatus
        // null.
        Assert.Equal(3, dw.ImportString("1,\"秤,一\",寺冈,127.0.0.2,2024-01-01 00:00:00,0,\r\n2,秤二,托利多,127.0.0.3,,0,1\r\n3,秤三,寺冈xx,127.0.0.4,,0,1\r\n", FileSaveAsType.Csv));
        Assert.Equal("秤,一", dw.GetItemString(1, "name"));
        Assert.True(dw.IsItemNull(1, "netstatus"));
        Assert.Equal(2, dw.FindRow("Ipaddress='127.0.0.3'", 1, dw.RowCount));
        // Row 3 has type 寺冈xx, which is in the excluded list, so FindRow returns 0 for no match.
        Assert.Equal(0, dw.FindRow("code=3 and type not in ('寺冈xx','寺冈SM110xx','寺冈SM12xx0')", 1, dw.RowCount));
        // The search starts at row 2, so the code=1 row is skipped and 0 is returned.
        Assert.Equal(0, dw.FindRow("code=1", 2, dw.RowCount));
        dw.SetItemDouble(2, "netstatus", 0);
        // The exported list is zero-based: rows[1] is grid row 2, whose netstatus was just set to
        // 0.
        List<xdic> rows = dw.ExportJson(1, dw.RowCount, "", "");
        Assert.Equal("0", rows[1].GetString("netstatus"));
        Assert.Equal("2024-01-01 00:00:00", rows[0].GetString("lastdate"));
    }
}
