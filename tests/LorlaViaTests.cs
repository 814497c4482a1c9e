/*
 * Drives the lorlaVia setup window by reflection: each test creates the form, sets its private
 * controls and invokes its private handlers directly, then checks files, INI values and database
 * rows. A timer on a pool thread answers every message box and file dialog, keeping each message's
 * text, so handlers that wait on a dialog run to the end. LorlaViaServers, shared through
 * IClassFixture, starts two private MariaDB servers with a ForestServer process on each before the
 * tests and kills them afterwards, while the local store is reached through its socket. The test
 * constructor clears the install and temp folders, so one test's files never reach the next.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Jalmevik;
using lorlaVia;
using MySqlConnector;
using Xunit;

// lorlaVia's jobs through w_lorlavia's own handlers. Under the path shim (stubs/iomap, preloaded by
// lorlavia.runsettings) the drive D:\ is the folder IOMAP_DRIVE beside the tests: Jalmevik, MariaDB.
// Each message box the setup shows is answered (Yes/OK) by a timer and its text kept in Shown.
public class LorlaViaTests : IDisposable, IClassFixture<LorlaViaServers>
{
    /// <summary>
    /// The build output folder, holding SetupTool.exe, zgSQL.zip and the working copies made by the
    /// tests.
    /// </summary>
    static readonly string App = NoName.ApplicationPath;
    static readonly string D = LorlaViaServers.D;
    /// <summary>
    /// Written by the timer thread and read by the test thread, so additions take a lock.
    /// </summary>
    readonly List<string> Shown = new List<string>();
    readonly System.Threading.Timer closer;
    /// <summary>
    /// When not null, the timer types this path into any open file dialog and presses its open
    /// button; null leaves dialogs open.
    /// </summary>
    string pick = null;
    w_lorlavia w;

    readonly LorlaViaServers servers;

    public LorlaViaTests(LorlaViaServers servers)
    {
        this.servers = servers;
        foreach (string dir in new[] { D + "/Jalmevik", D + "/MariaDB", App + "/Temp", App + "/temp" })
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        Directory.CreateDirectory(App + "/DbConfig");
        // Sets the private static default of ResourceLocator so lookups through it search the
        // w_lorlavia assembly.
        typeof(Json.ResourceLocator).GetField("__default", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, new Json.ResourceLocator(typeof(w_lorlavia).Assembly));
        // Runs Answer every 200 ms from 200 ms after construction until Dispose.
        closer = new System.Threading.Timer(_ => Answer(), null, 200, 200);
    }

    public void Dispose()
    {
        // The timer goes first so no tick reaches a form that is being disposed.
        closer.Dispose();
        if (w != null) w.Dispose();
    }

    /// <summary>
    /// Runs on a pool thread: it reads the private text of each message box and sets its
    /// DialogResult to Yes through BeginInvoke on the form's thread, which closes the box.
    /// </summary>
    void Answer()
    {
        try
        {
            // ToList snapshots OpenForms; if forms open or close meanwhile, the
            // InvalidOperationException is swallowed and the next tick retries.
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (f.GetType().Name == "MessageBoxForm")
                {
                    lock (Shown) Shown.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                    f.BeginInvoke((Action)(() => f.DialogResult = DialogResult.Yes));
                }
                else if (f.GetType().Name == "DialogForm" && pick != null)
                {
                    // The dialog form keeps its FileDialog in the private field owner; the name
                    // box and button are then private fields of FileDialog.
                    var dialog = (FileDialog)f.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                    f.BeginInvoke((Action)(() =>
                    {
                        Dialog<ComboBox>(dialog, "fileNameComboBox").Text = pick;
                        Dialog<Button>(dialog, "openSaveButton").PerformClick();
                    }));
                }
            }
        }
        catch (InvalidOperationException) { }
    }

    /// <summary>
    /// Reads a private field of FileDialog by name and casts it to the control type asked for.
    /// </summary>
    static T Dialog<T>(FileDialog dialog, string name) => (T)typeof(FileDialog).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);

    w_lorlavia Open()
    {
        // Storing the window in w lets Get, Call and Dispose reach it.
        w = new w_lorlavia();
        w.Show();
        return w;
    }

    /// <summary>
    /// Reads a field of the current window by name, whether public or not.
    /// </summary>
    T Get<T>(string name) => (T)typeof(w_lorlavia).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(w);

    /// <summary>
    /// Invokes a private handler as its event would, with the sender and EventArgs.Empty; an
    /// exception inside it comes wrapped in TargetInvocationException.
    /// </summary>
    void Call(string handler, object sender = null) =>
        typeof(w_lorlavia).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w, new[] { sender, EventArgs.Empty });

    bool WaitFor(Func<bool> done, int seconds = 60)
    {
        var sw = Stopwatch.StartNew();
        // DoEvents pumps messages so the form's own work and the timer's BeginInvoke calls run
        // while waiting.
        while (!done() && sw.Elapsed.TotalSeconds < seconds) { Application.DoEvents(); Thread.Sleep(50); }
        // The condition is checked once more, so one that became true at the deadline still
        // passes.
        return done();
    }

    static string Build(string file) => Path.Combine(App, file);

    [Fact]
    public void StartUpFillsPackageScriptAndAddress()
    {
        Directory.CreateDirectory(D + "/Jalmevik");
        // An empty package file is enough for startup to find it and fill txtMariadb.
        File.WriteAllText(D + "/Jalmevik/mariadb-10.1.38-winx64.zip", "");
        Open();
        // The expected text is the path as the window builds it: the D:\ drive, a lower-case
        // folder, then the found name with forward slashes.
        Assert.Equal(@"D:\jalmevik/mariadb-10.1.38-winx64.zip", Get<TextBox>("txtMariadb").Text);
        Assert.Equal(App + @"\zgSQL.zip", Get<TextBox>("txtSQL").Text);
        Assert.NotEqual(string.Empty, w.ipaddress);
    }

    [Fact]
    public void DownloadFetchesAndUnpacksThePackages()
    {
        // The download server is killed in finally even when an assertion fails.
        Process server = Downloads();
        try
        {
            Open();
            Call("cmbStart_Click");
            // On failure the message lists every text shown, separated by '|'.
            Assert.True(WaitFor(() => Shown.Contains("安装文件下载成功,可以开始安装了!")), string.Join("|", Shown));
        }
        finally { server.Kill(); }
        // Each path is also the assertion's message, so a failure names the missing file.
        Assert.True(File.Exists(D + "/Jalmevik/Tiger/Tiger.exe"), D + "/Jalmevik/Tiger/Tiger.exe");
        Assert.True(File.Exists(D + "/Jalmevik/solriVia/solriVia.ini"), D + "/Jalmevik/solriVia/solriVia.ini");
        Assert.True(File.Exists(App + @"\Temp\Maxmis.zip"));
        Assert.True(File.Exists(D + "/Jalmevik/HeidiSQL_Setup.exe"), D + "/Jalmevik/HeidiSQL_Setup.exe");
        Assert.StartsWith(@"D:\Jalmevik\mariadb-10.1.", Get<TextBox>("txtMariadb").Text);
    }

    [Fact]
    public void DownloadThatFailsGivesTheButtonsBack()
    {
        Open();
        Call("cmbStart_Click");
        // Right after the click the start button is disabled while the download runs.
        Assert.False(Get<Button>("cmbStart").Enabled);
        // No download server runs here, so the download fails; the three buttons must come back
        // enabled after a message, within 20 seconds.
        Assert.True(WaitFor(() => Shown.Count > 0 && Get<Button>("cmbStart").Enabled && Get<Button>("cmbSetup").Enabled && Get<Button>("cmbExit").Enabled, 20));
    }

    static Process Downloads()
    {
        string root = Path.Combine(Path.GetTempPath(), "lorla-downloads");
        // serve.sh gets SetupTool.exe, the root folder and port 3000.
        var server = Process.Start(LorlaViaServers.Plain("bash", $"{Build("../../../../stubs/downloads/serve.sh")} {Build("SetupTool.exe")} {root} 3000"));
        var sw = Stopwatch.StartNew();
        while (!File.Exists(root + "/downloads/SetupFiles/Puma.zip") && sw.Elapsed.TotalSeconds < 20) Thread.Sleep(100);
        // After Puma.zip appears, or after 20 seconds, one more second passes before returning.
        Thread.Sleep(1000);
        return server;
    }

    [Fact]
    public void BrowseSetsThePackage()
    {
        Open();
        Directory.CreateDirectory(D + "/Jalmevik");
        File.WriteAllText(D + "/Jalmevik/mariadb-10.1.38-winx64.zip", "");
        // The timer types this path into the dialog that Button2_Click opens.
        pick = D + "/Jalmevik/mariadb-10.1.38-winx64.zip";
        Call("Button2_Click");
        Assert.Equal(pick, Get<TextBox>("txtMariadb").Text);
    }

    [Fact]
    public void Label2WritesShortcutsAndLabel7WritesMyIni()
    {
        Directory.CreateDirectory(D + "/Jalmevik/Maxmis");
        // Any executable serves as the Maxmis program; only its path is checked.
        File.Copy(Build("SetupTool.exe"), D + "/Jalmevik/Maxmis/Maxmis.exe");
        string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        // The old shortcut is removed so the assertion sees only one this handler writes.
        File.Delete(desktop + "/示例进销存管理系统.lnk");
        // The copied tool writes a .log beside itself naming how it was called, which the last
        // lines read.
        File.Copy(Build("SetupTool.exe"), Build("notepad.exe"), true);
        File.Delete(Build("notepad.exe.log"));
        Open();
        Call("Label2_DoubleClick");
        // The shortcut is read as text and must name Maxmis.exe as its target.
        Assert.Contains(@"TargetPath=D:\jalmevik\Maxmis\Maxmis.exe", File.ReadAllText(desktop + "/示例进销存管理系统.lnk"));
        // No Maxpos program was set up, so no Maxpos shortcut is written.
        Assert.False(File.Exists(desktop + "/Maxpos.lnk"));

        // Makes the handler's relative DbConfig path resolve under App.
        Directory.SetCurrentDirectory(App);
        Call("Label7_DoubleClick");
        string ini = File.ReadAllText(Build("DbConfig/my.ini"));
        Assert.Contains("[mysqld]", ini);
        Assert.Contains("datadir = D:/MariaDB/data", ini);
        // The editor is started without waiting, so its log is polled for.
        Assert.True(WaitFor(() => File.Exists(Build("notepad.exe.log")), 20));
        Assert.Contains(@"DbConfig\my.ini", File.ReadAllText(Build("notepad.exe.log")));
    }

    [Fact]
    public void LabSqlPacksNothingOffTheDeveloperPcs()
    {
        DateTime before = File.GetLastWriteTime(Build("zgSQL.zip"));
        Open();
        Call("LabSQL_DoubleClick");
        // An unchanged write time and no message show the handler did nothing on this machine.
        Assert.Equal(before, File.GetLastWriteTime(Build("zgSQL.zip")));
        Assert.Empty(Shown);
    }

    // 开始安装: fields as a user fills them, then the button's handler
    void Setup(string corpid, string organ, bool branch = false, string center = "", object sender = null)
    {
        // An already open window is reused, so settings made before the call, such as txtSQL or
        // chkDepart, stay in place.
        if (w == null) Open();
        Get<RadioButton>(branch ? "rtype2" : "rtype1").Checked = true;
        Get<TextBox>("txtCorpid").Text = corpid;
        Get<TextBox>("txtOrgan").Text = organ;
        Get<TextBox>("txtCenter").Text = center;
        Call("CmbSetup_Click", sender);
    }

    // the install folder as 下载安装文件 leaves it, and MariaDB counted as installed
    static void Installed()
    {
        foreach (string app in new[] { "Maxmis", "Elritec", "Puma", "Tiger" })
        {
            Directory.CreateDirectory(D + "/Jalmevik/" + app);
            // Each app gets an INI whose Server value is empty and a copy of SetupTool.exe as its
            // program.
            File.WriteAllText($"{D}/Jalmevik/{app}/{app}.ini", "[Main]\r\nServer=\r\n");
            File.Copy(Build("SetupTool.exe"), $"{D}/Jalmevik/{app}/{app}.exe");
        }
        // The template folder that setup renames for the customer, as db577001 in the first setup
        // test.
        Directory.CreateDirectory(D + "/Jalmevik/Tiger/bill_print/db500001");
        // Copies named as installers; a .log beside one afterwards shows setup ran it.
        foreach (string tool in new[] { "HeidiSQL_Setup.exe", "sysdiag-all-5.0.17.4.exe", "mysql-connector-odbc-5.1.11-win32.msi" })
            File.Copy(Build("SetupTool.exe"), D + "/Jalmevik/" + tool);
        Directory.CreateDirectory(D + "/MariaDB/data");
    }

    /// <summary>
    /// Reads one key from an app's INI, giving an empty string when it is missing.
    /// </summary>
    static string Ini(string app, string section, string key) => new Jalmevik.Forest.OptionCarry($"{D}/Jalmevik/{app}/{app}.ini").GetString(section, key);

    [Fact]
    public void SetupOfANewCustomer()
    {
        // The cloud knows the shop but marks it not completed.
        servers.Shop("577001", "01", "新客户总店");
        Installed();
        Setup("577001", "01");

        Assert.Contains("服务器安装配置完成！", Shown);
        // A finished setup sets IsCompleted to 1 in the cloud.
        Assert.Equal("1", servers.Cloud("select IsCompleted from sys_shop where corpid='577001' and code='01'"));
        Assert.Equal("新客户总店", servers.Cloud("select name from sys_organ where corpid='577001' and code='01'"));
        Assert.Equal("01", LorlaViaServers.Scalar(LorlaViaServers.Local, "select posid from db577001.poslist where corpid='577001'"));
        Assert.Equal("01", LorlaViaServers.Scalar(LorlaViaServers.Local, "select message from db577001.system_config where corpid='577001' and code='MS'"));
        // Shop stores the operator as '2' plus the corpid after its first character: "577001"
        // gives "277001".
        Assert.Equal("277001", LorlaViaServers.Scalar(LorlaViaServers.Local, "select code from db577001.operator"));
        Assert.Equal("sh_scale", LorlaViaServers.Scalar(LorlaViaServers.Local, "select table_name from information_schema.tables where table_schema='db577001' and table_name='sh_scale'"));
        Assert.Equal("127.0.0.1", Ini("Maxmis", "Main", "Server"));
        Assert.Equal("577001", Ini("Elritec", "Main", "CorpID"));
        Assert.True(Directory.Exists(D + "/Jalmevik/Tiger/bill_print/db577001"));
        // Tiger.exe was run with a fixed argument, as its log shows.
        Assert.Contains("Tiger.exe aaaaaa", File.ReadAllText(D + "/Jalmevik/Tiger/Tiger.exe.log"));
        Assert.True(File.Exists(D + "/Jalmevik/mysql-connector-odbc-5.1.11-win32.msi.log"), D + "/Jalmevik/mysql-connector-odbc-5.1.11-win32.msi.log");
        Assert.True(File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "/分店数据通讯.lnk"));
        Assert.Contains("netsh advfirewall", File.ReadAllText(App + @"\Temp\添加防火墙规则.bat"));

        Shown.Clear();
        // A second setup for the same shop is refused with a single message and nothing else.
        Setup("577001", "01");
        Assert.Equal(new[] { "服务器已安装完成,不允许重复安装!" }, Shown);
    }

    [Fact]
    public void SetupStopsAtATableScriptThatFails()
    {
        servers.Shop("577004", "01", "脚本出错");
        Installed();
        string zip = Path.Combine(Path.GetTempPath(), "lorla-zgSQL.zip");
        using (var pack = Ionic.Zip.ZipFile.Read(Build("zgSQL.zip")))
        {
            // DotNetZip applies the password to entries added after it is set.
            pack.Password = "ZIP_PASSWORD_PLACEHOLDER";
            // The comma before the closing parenthesis makes this script fail when it runs.
            pack.AddEntry("db500001/table/zz_note.sql", "CREATE TABLE IF NOT EXISTS zz_note (code varchar(20) NOT NULL,);");
            pack.Save(zip);
        }
        Open();
        // The window takes its table scripts from the altered package instead of zgSQL.zip.
        Get<TextBox>("txtSQL").Text = zip;
        Setup("577004", "01");

        Assert.Contains(Shown, m => m.StartsWith("数据库脚本执行失败") && m.Contains("zz_note.sql"));
        Assert.DoesNotContain("服务器安装配置完成！", Shown);
        // A failed script leaves the cloud flag at 0.
        Assert.Equal("0", servers.Cloud("select IsCompleted from sys_shop where corpid='577004' and code='01'"));
    }

    [Fact]
    public void SetupOfABranchOfAnExistingCustomer()
    {
        servers.Shop("577002", "01", "老客户总店", completed: true);
        servers.Shop("577002", "02", "老客户分店");
        // Creates the head office's store database, which the branch setup registers itself into.
        servers.HeadOffice("577002", "01");
        Installed();
        Open();
        // Turns on department creation, checked below as sys_depart code "0201".
        Get<CheckBox>("chkDepart").Checked = true;
        // The head office is given as host and port.
        Setup("577002", "02", branch: true, center: "127.0.0.1:" + LorlaViaServers.HeadOfficePort);

        Assert.Contains("部门自动创建成功!", Shown);
        Assert.Contains("服务器安装配置完成！", Shown);
        Assert.Equal("01", servers.Cloud("select centerid from sys_organ where corpid='577002' and code='02'"));
        Assert.Equal("01", LorlaViaServers.Scalar(LorlaViaServers.HeadOfficeDb, "select centerid from db577002.sys_organ where code='02'"));
        // The department code is the organ code plus "01": "02" gives "0201".
        Assert.Equal("0201", LorlaViaServers.Scalar(LorlaViaServers.HeadOfficeDb, "select code from db577002.sys_depart where organ='02'"));
        Assert.Equal("02", LorlaViaServers.Scalar(LorlaViaServers.Local, "select posid from db577002.poslist"));
        // The Maxmis INI gets a section named after the head office code "01" holding its address.
        Assert.Equal("127.0.0.1:" + LorlaViaServers.HeadOfficePort, Ini("Maxmis", "01", "Server"));
        Assert.Equal(LorlaViaServers.HeadOfficePort.ToString(), Ini("Elritec", "Remote", "Port"));
    }

    // a POS branch (nature 9) is registered in the head office's poslist, which this head office lacks
    [Fact]
    public void SetupOfAPosBranchStopsWhenHeadOfficeRefusesIt()
    {
        servers.Shop("577005", "01", "总店", completed: true);
        servers.Shop("577005", "02", "收银分店");
        servers.HeadOffice("577005", "01");
        // Inserts the branch as nature 9 into the head office's sys_organ before setup runs.
        LorlaViaServers.Run(LorlaViaServers.HeadOfficeDb + ";Database=db577005", "insert into sys_organ(corpid,code,name,branch_id,centerid,nature,state) values('577005','02','收银分店','02','01','9','正常');");
        Installed();
        try { Setup("577005", "02", branch: true, center: "127.0.0.1:" + LorlaViaServers.HeadOfficePort); }
        finally { LorlaViaServers.Run(LorlaViaServers.Local, "drop database if exists maxpos;"); }

        Assert.DoesNotContain("服务器安装配置完成！", Shown);
        // The refused setup leaves the branch's cloud flag at 0.
        Assert.Equal("0", servers.Cloud("select IsCompleted from sys_shop where corpid='577005' and code='02'"));
    }

    [Fact]
    public void SetIniConfigRewritesOnlyTheIniFiles()
    {
        servers.Shop("577003", "01", "改配置", completed: true);
        Installed();
        // The public static SetIniConfig switches Label6_DoubleClick to rewrite the INI files;
        // finally sets it back to "NO" for later tests.
        typeof(w_lorlavia).Assembly.GetType("lorlaVia.Program").GetField("SetIniConfig").SetValue(null, "YES");
        try
        {
            Open();
            Get<TextBox>("txtCurrentIP").Text = "10.1.2.3";
            Get<RadioButton>("rtype1").Checked = true;
            Get<TextBox>("txtCorpid").Text = "577003";
            Get<TextBox>("txtOrgan").Text = "01";
            Call("Label6_DoubleClick");
        }
        finally { typeof(w_lorlavia).Assembly.GetType("lorlaVia.Program").GetField("SetIniConfig").SetValue(null, "NO"); }

        Assert.Equal("10.1.2.3", Ini("Maxmis", "Main", "Server"));
        Assert.Equal("577003", Ini("Puma", "Main", "Corpid"));
        Assert.Empty(Shown);
        // No Tiger log and an unrenamed template folder show only the INI files changed.
        Assert.False(File.Exists(D + "/Jalmevik/Tiger/Tiger.exe.log"));
        Assert.True(Directory.Exists(D + "/Jalmevik/Tiger/bill_print/db500001"));
        // Scalar returns "" when no row comes back, so no customer database was created.
        Assert.Equal("", LorlaViaServers.Scalar(LorlaViaServers.Local, "select 1 from information_schema.schemata where schema_name='db577003'"));
    }

    [Theory]
    [InlineData(false, "577009", "01", "请设置用户类型!")]
    [InlineData(true, "", "01", "请先设置用户ID")]
    [InlineData(true, "577009", "", "请先设置门店代码!")]
    [InlineData(true, "577009';", "01", "用户ID或门店代码含有非法字符!")]
    public void SetupRefusesIncompleteInput(bool type, string corpid, string organ, string message)
    {
        Open();
        // With type false rtype1 is unchecked and rtype2 is never set, so no user type is chosen.
        Get<RadioButton>("rtype1").Checked = type;
        Get<TextBox>("txtCorpid").Text = corpid;
        Get<TextBox>("txtOrgan").Text = organ;
        Call("CmbSetup_Click");
        // Only the message of the first failed check is shown.
        Assert.Equal(new[] { message }, Shown);
    }
}

// The cloud (app-server stand-in on 7299) and a head office (another on HeadOfficePort), each on its own
// MariaDB started here; the local store is this machine's MariaDB (root password DB_ROOT_PASSWORD, set by .ci/run).
public class LorlaViaServers : IDisposable
{
    /// <summary>
    /// The folder that stands for drive D:\; empty when IOMAP_DRIVE is unset.
    /// </summary>
    public static readonly string D = Environment.GetEnvironmentVariable("IOMAP_DRIVE") ?? "";
    /// <summary>
    /// The ports are picked once, when the class is first used.
    /// </summary>
    public static readonly int HeadOfficePort = FreePort();
    public const string Local = "Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=root";
    public static readonly string CloudDb = "Server=127.0.0.1;User ID=root;Port=" + FreePort();
    public static readonly string HeadOfficeDb = "Server=127.0.0.1;User ID=root;Port=" + FreePort();
    /// <summary>
    /// The lorlaVia SQL scripts, four folders up from the build output.
    /// </summary>
    static readonly string Sql = NoName.ApplicationPath + "/../../../../lorlaVia/SQL/MariaDB/";
    /// <summary>
    /// Every process started for the tests, so Dispose can kill it.
    /// </summary>
    readonly List<Process> started = new List<Process>();

    public LorlaViaServers()
    {
        // If starting fails partway, servers already started are killed before the exception goes
        // on.
        try { Start(); }
        catch { Dispose(); throw; }
    }

    void Start()
    {
        MariaDB("cloud", CloudDb);
        MariaDB("headoffice", HeadOfficeDb);
        Run(CloudDb, "create database lorla_cloud; create database unpointx;");
        // The cloud database takes sys_organ from its script, sys_shop as a copy with completion
        // columns, and sys_token.
        Run(CloudDb + ";Database=lorla_cloud", Script("db500001/table/sys_organ") + "create table sys_shop like sys_organ; alter table sys_shop add ORGAN_CODE varchar(20), add IsCompleted int default 0;"
            + "create table sys_token(corpid varchar(20), organ varchar(20), type varchar(20), state varchar(20));");
        // The shared unpointx database gets its tables from scripts plus extra columns, one app
        // row and one price-type setting.
        Run(CloudDb + ";Database=unpointx", Script("public/table/system_config") + Script("unpointx/table/sys_app") + Script("db500001/table/operator")
            + "alter table sys_app add nd varchar(10); alter table operator add wokephone varchar(20);"
            + "insert into sys_app values('Maxmis','进销存','3.0','','x');"
            + "insert into system_config(corpid,code,status,message,title,type) values('SYSTEM','PluPriceType',1,'price','售价','HIDE');");
        Run(HeadOfficeDb, "create database unpointx;");
        Run(HeadOfficeDb + ";Database=unpointx", Script("public/table/system_config"));
        // One ForestServer serves the cloud database on 7299; the other serves the head office's
        // unpointx on HeadOfficePort.
        started.Add(Mono("ForestServer.exe", $"7299 lorla_cloud \"{CloudDb}\""));
        started.Add(Mono("ForestServer.exe", $"{HeadOfficePort} unpointx \"{HeadOfficeDb}\""));
        // Drops customer databases left in the local store by earlier runs.
        foreach (string db in new[] { "db577001", "db577002", "db577003", "db577004" }) Run(Local, $"drop database if exists {db};");
        Thread.Sleep(2000);
    }

    public void Dispose()
    {
        // Kills only the processes still running.
        foreach (Process p in started) if (!p.HasExited) p.Kill();
    }

    static string Script(string name) => File.ReadAllText(Sql + name + ".sql");

    /// <summary>
    /// Binds port 0 so the system picks a free port, then releases it and returns the number.
    /// </summary>
    static int FreePort()
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    void MariaDB(string name, string connection)
    {
        // Takes the port from the text after the last '=', which works because these connection
        // strings end with Port=.
        string port = connection.Substring(connection.LastIndexOf('=') + 1);
        string dir = Path.Combine(Path.GetTempPath(), "lorla-" + name);
        // Kills a server left by an earlier run through its pid file; ArgumentException means that
        // process is gone.
        if (File.Exists(dir + ".pid")) try { Process.GetProcessById(int.Parse(File.ReadAllText(dir + ".pid").Trim())).Kill(); Thread.Sleep(1000); } catch (ArgumentException) { }
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
        // A fresh data folder is created and initialised before the server starts.
        Process.Start(Plain("mariadb-install-db", $"--datadir={dir} --user=root --auth-root-authentication-method=normal --skip-test-db")).WaitForExit();
        // The server keeps its socket, pid and error files beside its data folder, with the port
        // from the connection string.
        started.Add(Process.Start(Plain("mariadbd", $"--no-defaults --datadir={dir} --port={port} --bind-address=127.0.0.1 --character-set-server=utf8mb4 --socket={dir}.sock --user=root --pid-file={dir}.pid --log-error={dir}.err")));
        var sw = Stopwatch.StartNew();
        // Retries "select 1" every 300 ms for up to 30 seconds and returns at the first success,
        // or quietly at the timeout.
        while (sw.Elapsed.TotalSeconds < 30)
        {
            try { Run(connection, "select 1"); return; }
            catch (MySqlException) { Thread.Sleep(300); }
        }
    }

    /// <summary>
    /// Runs an executable from the build output under mono, without the path shim.
    /// </summary>
    static Process Mono(string exe, string args) =>
        Process.Start(Plain("mono", Path.Combine(NoName.ApplicationPath, exe) + " " + args));

    // the servers run without the path shim
    public static ProcessStartInfo Plain(string file, string args)
    {
        // UseShellExecute must be false for the child's environment variables to be edited.
        var info = new ProcessStartInfo(file, args) { UseShellExecute = false };
        // Removing LD_PRELOAD keeps the shim the tests run under out of the child process.
        info.EnvironmentVariables.Remove("LD_PRELOAD");
        return info;
    }

    public static void Run(string connection, string sql)
    {
        using (var conn = new MySqlConnection(connection))
        {
            conn.Open();
            // The text may hold several statements, which run as one command.
            new MySqlCommand(sql, conn).ExecuteNonQuery();
        }
    }

    public static string Scalar(string connection, string sql)
    {
        using (var conn = new MySqlConnection(connection))
        {
            conn.Open();
            // Convert.ToString gives "" for a missing row or a NULL value.
            return Convert.ToString(new MySqlCommand(sql, conn).ExecuteScalar());
        }
    }

    public string Cloud(string sql) => Scalar(CloudDb + ";Database=lorla_cloud", sql);

    public void Shop(string corpid, string code, string name, bool completed = false)
    {
        // Deleting first lets a test set up the same shop again; sys_organ gets a row only when
        // the shop counts as completed.
        Run(CloudDb + ";Database=lorla_cloud", $"delete from sys_shop where corpid='{corpid}' and code='{code}'; delete from sys_organ where corpid='{corpid}' and code='{code}';"
            + $"insert into sys_shop(corpid,code,name,nature,state,IsCompleted) values('{corpid}','{code}','{name}','M1','正常',{(completed ? 1 : 0)});"
            + (completed ? $"insert into sys_organ(corpid,code,name,branch_id,centerid,nature,state) values('{corpid}','{code}','{name}','{code}','','M1','正常');" : "")
            + $"replace into unpointx.operator(code,oper_code,logid,name,password,state) values('2{corpid.Substring(1)}','2{corpid.Substring(1)}','admin','管理员','','正常');");
    }

    // the head office's store database, as its own setup left it
    public void HeadOffice(string corpid, string code)
    {
        // The customer database is dropped and recreated on every call.
        Run(HeadOfficeDb, $"drop database if exists db{corpid}; create database db{corpid};");
        Run(HeadOfficeDb + $";Database=db{corpid}", Script("public/table/system_config") + Script("db500001/table/sys_organ") + Script("db500001/table/sys_depart")
            + $"insert into sys_organ(corpid,code,name,branch_id,centerid,nature,state) values('{corpid}','{code}','总店','{code}','','M1','正常');");
        // Records the customer in the head office's unpointx.system_config under code CORPID.
        Run(HeadOfficeDb, $"replace into unpointx.system_config(corpid,code,message,type) values('SYSTEM','CORPID','{corpid}','HIDE');");
    }
}
