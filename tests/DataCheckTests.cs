/*
 * Runs w_data_check end to end against two MariaDB servers: the machine's own (Local) and a second
 * one started under /tmp/datacheck_remote (Remote). DataCheckServers loads the lorlaVia table
 * scripts and a few seed rows into dbchkt on both. It then starts one ForestServer.exe per
 * database on a free port and writes Elritec.ini with Main and Remote sections for the form to
 * read. Each test writes account rows to both sides through CheckedForm, shows the form, clicks
 * its check button, and then reads the result grid or the databases. The resend tests read and
 * close the resulting message box with a WinForms timer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Jalmevik;
using Jalmevik.Forest;
using Jalmevik.Forest.Elritec;
using MySqlConnector;
using Xunit;

// The store (local) and head-office (remote) sides of w_data_check: the machine's MariaDB and a second
// MariaDB started here in /tmp/datacheck_remote, each behind its own Forest stand-in, with the store
// schema (lorlaVia/SQL) in database dbchkt; Elritec.ini beside the program points at both.
public class DataCheckServers : IDisposable
{
    /// <summary>
    /// Both strings connect as root over a Unix socket with no database; Execute and Scalar append
    /// their own options.
    /// </summary>
    public const string Local = "Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=root";
    public const string Remote = "Server=/tmp/datacheck_remote/mysqld.sock;Protocol=Unix;User ID=root";
    /// <summary>
    /// Slots 0 and 1 hold the local and remote ForestServer processes and slot 2 the remote
    /// mariadbd; Dispose skips slots still null after a partial setup.
    /// </summary>
    readonly Process[] servers = new Process[3];

    public static void Execute(string cs, string sql)
    {
        // AllowUserVariables lets scripts that use @variables run through MySqlConnector. Callers
        // pick the database with use inside the SQL.
        using (var conn = new MySqlConnection(cs + ";AllowUserVariables=true"))
        {
            conn.Open();
            new MySqlCommand(sql, conn).ExecuteNonQuery();
        }
    }

    public static object Scalar(string cs, string sql)
    {
        // Scalar always reads dbchkt, and count(*) comes back as a long, which is why tests
        // compare with 0L and 1L.
        using (var conn = new MySqlConnection(cs + ";Database=dbchkt"))
        {
            conn.Open();
            return new MySqlCommand(sql, conn).ExecuteScalar();
        }
    }

    Process Start(string exe, string args)
    {
        return Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false, RedirectStandardOutput = true });
    }

    public DataCheckServers()
    {
        // If any step throws, the processes already started are killed before the exception goes
        // on, since a constructor that throws leaves no object for xUnit to dispose.
        try { Setup(); } catch { Dispose(); throw; }
    }

    void Setup()
    {
        string dir = "/tmp/datacheck_remote";
        // The data directory is created only on first use and reused afterwards, with root allowed
        // to log in through the socket.
        if (!Directory.Exists(dir + "/data"))
            Start("mariadb-install-db", $"--user=root --datadir={dir}/data --auth-root-authentication-method=socket").WaitForExit();
        // skip-networking leaves the remote server reachable only by its socket, and no-defaults
        // keeps the machine's option files from changing it.
        servers[2] = Start("mariadbd", $"--no-defaults --user=root --datadir={dir}/data --socket={dir}/mysqld.sock --skip-networking --character-set-server=utf8mb4 --pid-file={dir}/mysqld.pid");
        // dbchkt is dropped and rebuilt so every run starts from the same schema.
        string sql = "drop database if exists dbchkt; create database dbchkt; use dbchkt;";
        string root = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "lorlaVia"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
        // The public tables come first, then those of db500001, all joined into one script.
        foreach (string folder in new[] { "public", "db500001" })
            foreach (string file in Directory.GetFiles(Path.Combine(root, "lorlaVia/SQL/MariaDB", folder, "table"), "*.sql"))
                sql += File.ReadAllText(file);
        // Seed rows for corpid chkt and organ S01, the values the tests give the form as is_corpid
        // and Organ.
        sql += "insert into system_config(corpid,code,message) values('chkt','MS','S01');"
            + "insert into sys_organ(corpid,code,name) values('chkt','S01','一店');"
            + "insert into sys_depart(corpid,organ,code,organ_code) values('chkt','S01','D01','S01');";
        string ini = string.Empty;
        foreach (string cs in new[] { Local, Remote })
        {
            // Retries a trivial query for up to about 10 seconds, since the remote server may
            // still be starting.
            for (int i = 0; i < 50; i++)
                try { Execute(cs, "select 1"); break; } catch (MySqlException) { Thread.Sleep(200); }
            Execute(cs, sql);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Each server gets its port, dbchkt as default database and the connection string of
            // its own MariaDB.
            servers[cs == Local ? 0 : 1] = Start("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ForestServer.exe")}\" {port} dbchkt \"{cs}\"");
            for (int i = 0; i < 50 && !new HttpConnection().Connect("127.0.0.1", port); i++) Thread.Sleep(200);
            // Local becomes section Main and remote becomes section Remote, each naming the port
            // just chosen.
            ini += $"[{(cs == Local ? "Main" : "Remote")}]\nServer=127.0.0.1\nPort={port}\n";
        }
        // The ini is written to NoName.ApplicationPath and replaces any earlier one there.
        File.WriteAllText(Path.Combine(NoName.ApplicationPath, "Elritec.ini"), ini);
    }

    public void Dispose()
    {
        foreach (Process p in servers) if (p != null && !p.HasExited) p.Kill();
    }
}

// Alone, so that no other class's dialog closer takes this one's message box, nor this one theirs.
[CollectionDefinition("DataCheck", DisableParallelization = true)]
public class DataCheckCollection { }

[Collection("DataCheck")]
public class DataCheckTests : IClassFixture<DataCheckServers>
{
    /// <summary>
    /// Reads a private instance field by name through reflection, throwing if the field is missing
    /// or of another type.
    /// </summary>
    static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

    // Both sides hold 2026-03-01 alike; 2026-03-02 holds 3 locally and 2 at head office; then each
    // side's own further rows.
    w_data_check CheckedForm(string local = "", string remote = "")
    {
        // {0} is the 2026-03-02 amount and {1} is any further value tuples. Every row has moditime
        // 2020-01-01, so rows stamped by a resend can be told apart. Deleting first keeps each
        // test independent of the last on the shared servers.
        string rows = "delete from account; insert into account(busdate,organ,code,amount,sum_cost,sum_price,moditime) values"
            + "('2026-03-01','S01','A',5,10,15,'2020-01-01'),('2026-03-02','S01','A',{0},6,9,'2020-01-01'){1};";
        DataCheckServers.Execute(DataCheckServers.Local, "use dbchkt;" + string.Format(rows, 3, local));
        DataCheckServers.Execute(DataCheckServers.Remote, "use dbchkt;" + string.Format(rows, 2, remote));
        // These static dates set the range the check covers, all of March 2026.
        Program.ad_startdate = new DateTime(2026, 3, 1);
        Program.ad_enddate = new DateTime(2026, 3, 31);
        var form = new w_data_check { is_corpid = "chkt", Organ = "S01" };
        form.Show();
        // The form is shown before the click so the check runs against a live window.
        Field<Button>(form, "cmbEnter").PerformClick();
        return form;
    }

    [Fact]
    public void CheckMarksTheDayThatDiffers()
    {
        var form = CheckedForm();
        var dw = Field<n_dwobject>(form, "dw_1");
        // Two days give two rows, and FindRow searches rows 1 to 2 and returns a 1-based index.
        // Day 2 is flagged with ifchoosed 1 and amounts 3 against 2, while day 1 matches on both
        // sides and stays 0.
        Assert.Equal(2, dw.RowCount);
        Assert.Equal(2, dw.FindRow("busdate='2026-03-02' and ifchoosed=1 and amou_fd=3 and amou_zb=2", 1, 2));
        Assert.Equal(1, dw.FindRow("busdate='2026-03-01' and ifchoosed=0 and cost_fd=10 and cost_zb=10", 1, 2));
        form.Close();
    }

    [Fact]
    public void CheckMarksADayFoundOnOneSideOnly()
    {
        // March 3 exists only locally and March 4 only at head office; each still yields a flagged
        // row, four rows in all in date order.
        var form = CheckedForm(",('2026-03-03','S01','A',1,2,3,'2020-01-01')", ",('2026-03-04','S01','A',1,2,3,'2020-01-01')");
        var dw = Field<n_dwobject>(form, "dw_1");
        Assert.Equal(4, dw.RowCount);
        Assert.Equal(3, dw.FindRow("busdate='2026-03-03' and ifchoosed=1", 1, 4));
        Assert.Equal(4, dw.FindRow("busdate='2026-03-04' and ifchoosed=1", 1, 4));
        form.Close();
    }

    // the text of the message box that the click shows, which is closed
    static string Shown(Action click)
    {
        // The timer ticks on the UI thread while the modal box runs its own message loop inside
        // click. That lets it read the box's text and close it; without the timer, click would
        // never return.
        var timer = new System.Windows.Forms.Timer { Interval = 300 };
        string message = null;
        timer.Tick += (s, e) =>
        {
            // ToList copies the open forms first, since closing one inside the loop changes
            // Application.OpenForms.
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
            {
                // If several boxes appear, message keeps the text of the last one closed, and it
                // stays null when none appeared.
                message = (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                f.Close();
            }
        };
        timer.Start();
        click();
        timer.Stop();
        return message;
    }

    [Fact]
    public void ResendDeletesRemoteRowsAndStampsLocalOnes()
    {
        var form = CheckedForm();
        // through the grid's right-click 数据重传, which does what the form's 数据重传 button does
        var grid = (DataGridView)typeof(Sybase.DataWindow.DataWindowControl).GetField("grid", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Field<n_dwobject>(form, "dw_1"));
        string message = Shown(() => grid.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "数据重传").PerformClick());
        form.Close();
        // Only the flagged day is resent: its head-office rows are deleted and its local row gets
        // a newer moditime, while day 1 keeps its remote row and old local stamp.
        Assert.Equal("数据重传成功!", message);
        Assert.Equal(0L, DataCheckServers.Scalar(DataCheckServers.Remote, "select count(*) from account where busdate='2026-03-02'"));
        Assert.Equal(1L, DataCheckServers.Scalar(DataCheckServers.Remote, "select count(*) from account where busdate='2026-03-01'"));
        Assert.Equal(1L, DataCheckServers.Scalar(DataCheckServers.Local, "select count(*) from account where busdate='2026-03-02' and moditime>'2020-01-01'"));
        Assert.Equal(1L, DataCheckServers.Scalar(DataCheckServers.Local, "select count(*) from account where busdate='2026-03-01' and moditime='2020-01-01'"));
    }

    [Fact]
    public void ResendStopsAtAFailingHeadOffice()
    {
        var form = CheckedForm();
        // Port 1 has no listener, so every call to head office fails. The asserts check that the
        // box reports something other than success and that neither side changed.
        form.sqlra.ServerPort = "1";
        string message = Shown(() => Field<Button>(form, "cmbSend").PerformClick());
        form.Close();
        Assert.NotNull(message);
        Assert.NotEqual("数据重传成功!", message);
        Assert.Equal(1L, DataCheckServers.Scalar(DataCheckServers.Remote, "select count(*) from account where busdate='2026-03-02'"));
        Assert.Equal(0L, DataCheckServers.Scalar(DataCheckServers.Local, "select count(*) from account where moditime>'2020-01-01'"));
    }

    [Fact]
    public void ResendBeforeAnyCheckDoesNothing()
    {
        // No check has run, so the click only has to return without throwing; a message box here
        // would block the test, since no timer closes it.
        var form = new w_data_check { is_corpid = "chkt", Organ = "S01" };
        form.Show();
        Field<Button>(form, "cmbSend").PerformClick();
        form.Close();
    }
}
