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
using Xunit;

// lorlaVia's jobs through w_lorlavia's own handlers. D:\ is the file-system root under the path shim
// (stubs/iomap, preloaded by lorlavia.runsettings), so the setup's folders are /Jalmevik and /MariaDB.
// Each message box the setup shows is answered (Yes/OK) by a timer and its text kept in Shown.
public class LorlaViaTests : IDisposable
{
    static readonly string App = NoName.ApplicationPath;
    readonly List<string> Shown = new List<string>();
    readonly System.Threading.Timer closer;
    string pick = null;
    w_lorlavia w;

    public LorlaViaTests()
    {
        foreach (string dir in new[] { "/Jalmevik", "/MariaDB", App + "/Temp" })
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        Directory.CreateDirectory(App + "/DbConfig");
        typeof(Json.ResourceLocator).GetField("__default", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, new Json.ResourceLocator(typeof(w_lorlavia).Assembly));
        closer = new System.Threading.Timer(_ => Answer(), null, 200, 200);
    }

    public void Dispose()
    {
        closer.Dispose();
        if (w != null) w.Dispose();
    }

    void Answer()
    {
        try
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (f.GetType().Name == "MessageBoxForm")
                {
                    lock (Shown) Shown.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                    f.BeginInvoke((Action)(() => f.DialogResult = DialogResult.Yes));
                }
                else if (f.GetType().Name == "DialogForm" && pick != null)
                {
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

    static T Dialog<T>(FileDialog dialog, string name) => (T)typeof(FileDialog).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);

    w_lorlavia Open()
    {
        w = new w_lorlavia();
        w.Show();
        return w;
    }

    T Get<T>(string name) => (T)typeof(w_lorlavia).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(w);

    void Call(string handler, object sender = null) =>
        typeof(w_lorlavia).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w, new[] { sender, EventArgs.Empty });

    bool WaitFor(Func<bool> done, int seconds = 60)
    {
        var sw = Stopwatch.StartNew();
        while (!done() && sw.Elapsed.TotalSeconds < seconds) { Application.DoEvents(); Thread.Sleep(50); }
        return done();
    }

    static string Build(string file) => Path.Combine(App, file);

    [Fact]
    public void StartUpFillsPackageScriptAndAddress()
    {
        Directory.CreateDirectory("/Jalmevik");
        File.WriteAllText("/Jalmevik/mariadb-10.1.38-winx64.zip", "");
        Open();
        Assert.Equal(@"D:\jalmevik/mariadb-10.1.38-winx64.zip", Get<TextBox>("txtMariadb").Text);
        Assert.Equal(App + @"\zgSQL.zip", Get<TextBox>("txtSQL").Text);
        Assert.NotEqual(string.Empty, w.ipaddress);
    }

    [Fact]
    public void DownloadFetchesAndUnpacksThePackages()
    {
        Process server = Downloads();
        try
        {
            Open();
            Call("cmbStart_Click");
            Assert.True(WaitFor(() => Shown.Contains("安装文件下载成功,可以开始安装了!")), string.Join("|", Shown));
        }
        finally { server.Kill(); }
        Assert.True(File.Exists("/Jalmevik/Tiger/Tiger.exe"));
        Assert.True(File.Exists("/Jalmevik/solriVia/solriVia.ini"));
        Assert.True(File.Exists(App + "/Temp/Maxmis.zip"));
        Assert.True(File.Exists("/Jalmevik/HeidiSQL_Setup.exe"));
        Assert.StartsWith(@"D:\Jalmevik\mariadb-10.1.", Get<TextBox>("txtMariadb").Text);
    }

    static Process Downloads()
    {
        string root = Path.Combine(Path.GetTempPath(), "lorla-downloads");
        var server = Process.Start(new ProcessStartInfo("bash", $"{Build("../../../../stubs/downloads/serve.sh")} {Build("SetupTool.exe")} {root} 3000") { UseShellExecute = false });
        var sw = Stopwatch.StartNew();
        while (!File.Exists(root + "/downloads/SetupFiles/Puma.zip") && sw.Elapsed.TotalSeconds < 20) Thread.Sleep(100);
        Thread.Sleep(1000);
        return server;
    }

    [Fact]
    public void BrowseSetsThePackage()
    {
        Open();
        Directory.CreateDirectory("/Jalmevik");
        File.WriteAllText("/Jalmevik/mariadb-10.1.38-winx64.zip", "");
        pick = "/Jalmevik/mariadb-10.1.38-winx64.zip";
        Call("Button2_Click");
        Assert.Equal(pick, Get<TextBox>("txtMariadb").Text);
    }

    [Fact]
    public void Label2WritesShortcutsAndLabel7WritesMyIni()
    {
        Directory.CreateDirectory("/Jalmevik/Maxmis");
        File.Copy(Build("SetupTool.exe"), "/Jalmevik/Maxmis/Maxmis.exe");
        string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        File.Delete(desktop + "/示例进销存管理系统.lnk");
        File.Copy(Build("SetupTool.exe"), Build("notepad.exe"), true);
        File.Delete(Build("notepad.exe.log"));
        Open();
        Call("Label2_DoubleClick");
        Assert.Contains(@"TargetPath=D:\jalmevik\Maxmis\Maxmis.exe", File.ReadAllText(desktop + "/示例进销存管理系统.lnk"));
        Assert.False(File.Exists(desktop + "/Maxpos.lnk"));

        Directory.SetCurrentDirectory(App);
        Call("Label7_DoubleClick");
        string ini = File.ReadAllText(Build("DbConfig/my.ini"));
        Assert.Contains("[mysqld]", ini);
        Assert.Contains("datadir = D:/MariaDB/data", ini);
        Assert.True(WaitFor(() => File.Exists(Build("notepad.exe.log")), 20));
        Assert.Contains(@"DbConfig\my.ini", File.ReadAllText(Build("notepad.exe.log")));
    }

    [Fact]
    public void LabSqlPacksNothingOffTheDeveloperPcs()
    {
        DateTime before = File.GetLastWriteTime(Build("zgSQL.zip"));
        Open();
        Call("LabSQL_DoubleClick");
        Assert.Equal(before, File.GetLastWriteTime(Build("zgSQL.zip")));
        Assert.Empty(Shown);
    }
}
