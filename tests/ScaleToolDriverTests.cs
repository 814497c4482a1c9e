using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Jalmevik;
using Jalmevik.Forest;
using Jalmevik.Forest.solriVia;
using Sybase.DataWindow;
using Xunit;

// Store tool_scales (the lorlaVia schema) with three products, the Forest stand-in on it, the tool
// stand-ins where the drivers run them, and the HTTP scale stand-in on 127.0.0.21 and 127.0.0.22.
public class ScaleToolFixture : IDisposable
{
    public static readonly string Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
    public static readonly string HttpDir = Path.Combine(Path.GetTempPath(), "tool_scale_http");
    public int Port;
    Process forest, http;

    public ScaleToolFixture()
    {
        string ls_sql = "drop database if exists tool_scales; create database tool_scales; use tool_scales;";
        foreach (string file in Directory.GetFiles(Repo + "/lorlaVia/SQL/MariaDB/db500001/table", "*.sql"))
            ls_sql += File.ReadAllText(file);
        ForestServerFixture.RootExecute(ls_sql + File.ReadAllText(Repo + "/lorlaVia/SQL/MariaDB/public/table/system_config.sql") + @"
            insert into commodity(corpid,code,name,unit,spell,sort,provider,jjfs,price,memprice,keepday,state) values
                ('C1','2000011','苹果','斤','pg','01','P1',0,12.50,11.00,3,'正常'),('C1','2000022','香蕉,进口','斤','xj','01','P1',0,6.80,0,2,'正常'),
                ('C1','2000033','面包','个','mb','02','P1',1,5.00,0,1,'正常');
            insert into sell_data(corpid,organ,depart,code,price) values('C1','T01','D1','2000011',12.50),('C1','T01','D1','2000022',6.80),('C1','T01','D1','2000033',5.00);
            insert into sys_depart(corpid,organ,code,name,nature,state) values('C1','T01','D1','生鲜','M1','正常');
            insert into sh_tld(code,plu,zh) values('2000011',1,1),('2000022',2,1),('2000033',3,1);
            insert into pop_info(organ,depart,code,bill_type,spec_price,startdate,enddate) values('T01','D1','2000011','商品特价促销',9.90,curdate()-interval 1 day,curdate()+interval 1 day);
            insert into commodity_acc(code,bill_type,no,item,message) values('2000011','商品资料配料表',1,'产地','山东'),('2000011','商品资料配料表',2,'等级','一级,特');");
        var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        Port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        forest = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ForestServer.exe")}\" {Port} tool_scales") { UseShellExecute = false });
        foreach (string tool in new[] { "digicon/digicon.exe", "MUABLS.exe", "plu.exe", "link32.exe" })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(NoName.ApplicationPath, tool)));
            if (!File.Exists(Path.Combine(NoName.ApplicationPath, tool))) File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, tool), Path.Combine(NoName.ApplicationPath, tool), true);
        }
        if (Directory.Exists(HttpDir)) Directory.Delete(HttpDir, true);
        Directory.CreateDirectory(HttpDir);
        http = Process.Start(new ProcessStartInfo("python3", $"\"{Repo}/stubs/scaletools/scale_http.py\" {HttpDir} 127.0.0.21 127.0.0.22") { UseShellExecute = false });
        for (int i = 0; i < 50; i++)
        {
            try { new TcpClient("127.0.0.22", 11071).Close(); break; } catch { Thread.Sleep(200); }
        }
    }

    public void Dispose()
    {
        http.Kill();
        forest.Kill();
    }
}

public class ScaleToolDriverTests : IClassFixture<ScaleToolFixture>
{
    readonly ScaleToolFixture fixture;

    public ScaleToolDriverTests(ScaleToolFixture fixture)
    {
        this.fixture = fixture;
    }

    // Puts the scales (code, type, ip) in sh_scale and the grid, then presses 开始传输.
    w_scale Transfer(string as_ini, params string[] scales)
    {
        string ls_sql = "delete from tool_scales.sh_scale;", ls_grid = "";
        for (int i = 0; i < scales.Length; i += 3)
        {
            ls_sql += $"insert into tool_scales.sh_scale(code,name,type,ipaddress,serverid,state) values('{scales[i]}','秤{scales[i]}','{scales[i + 1]}','{scales[i + 2]}','T01','正常');";
            ls_grid += $"{scales[i]},秤{scales[i]},{scales[i + 1]},{scales[i + 2]},,0,1\r\n";
        }
        ForestServerFixture.RootExecute(ls_sql);
        File.WriteAllText(Path.Combine(NoName.ApplicationPath, "tool_solriVia.ini"), "[Main]\r\n" + as_ini);
        Program.Options = new OptionCarry(Path.Combine(NoName.ApplicationPath, "tool_solriVia.ini"));
        var w = new w_scale();
        w.zg = new HttpConnection();
        for (int i = 0; i < 50 && !w.zg.Connect("127.0.0.1", fixture.Port); i++) Thread.Sleep(200);
        w.OrganCode = "T01";
        w.dw_1.ImportString(ls_grid, FileSaveAsType.Csv);
        typeof(w_scale).GetMethod("cmdStart_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w, new object[] { null, null });
        return w;
    }

    static string Lastdate(string code)
    {
        return Query($"select ifnull(lastdate,'') from tool_scales.sh_scale where code='{code}'");
    }

    static string Query(string sql)
    {
        using (var conn = new MySqlConnector.MySqlConnection("Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=root"))
        {
            conn.Open();
            return Convert.ToString(new MySqlConnector.MySqlCommand(sql, conn).ExecuteScalar());
        }
    }

    static string Fresh(string code)
    {
        return Query($"select timestampdiff(second,lastdate,now())<60 from tool_scales.sh_scale where code='{code}'");
    }

    [Fact]
    public void SmScalesGetTheirPluFileThroughDigicon()
    {
        string ls_dir = Path.Combine(NoName.ApplicationPath, "digicon");
        var w = Transfer("", "11", "寺冈SM110", "127.0.0.21", "12", "寺冈SM120", "127.0.0.22", "13", "寺冈SM120", "127.0.0.x");
        string[] lines = File.ReadAllLines(Path.Combine(ls_dir, "digicon_127.0.0.21.plu"));
        Assert.Equal(3, lines.Length);
        Assert.StartsWith("1,100001,苹果,,,,9.90,0,2,6,5,3,0,17,181,,", lines[0]);
        Assert.StartsWith("2,200002,香蕉进口,,,,6.80,0,", lines[1]);
        Assert.Equal(lines, File.ReadAllLines(Path.Combine(ls_dir, "digicon_127.0.0.22.plu")));
        Assert.Contains("11:传送成功!", w.textBox1.Text);
        Assert.Contains("12:传送成功!", w.textBox1.Text);
        Assert.Contains("13:传送失败:no error", w.textBox1.Text);
        Assert.Equal("", Lastdate("13"));
        Assert.Equal("1", Fresh("11"));
        Assert.Equal("1", Fresh("12"));
    }

    [Fact]
    public void DjformLogsOnTheUiThreadAndSendsEachNoteUnderItsIndex()
    {
        // The 顶尖 tool AclasSDKConsole.exe, run from the working folder, prints its arguments
        string ls_tool = Path.Combine(NoName.ApplicationPath, "AclasSDKConsole.exe"), ls_plu = Path.Combine(NoName.ApplicationPath, "djform_plu.txt"), ls_form = ls_plu + ".form";
        File.WriteAllText(ls_tool, "#!/bin/sh\necho \"$@\"\n");
        Process.Start("chmod", $"+x \"{ls_tool}\"").WaitForExit();
        File.WriteAllText(ls_plu, "1,100001,苹果\r\n");
        File.WriteAllText(ls_form, "[{\"index\":1,\"PLUID\":1,\"Value\":\"产地\"},{\"index\":4,\"PLUID\":1,\"Value\":\"等级\"}]");
        var items = new List<global::g.xdic> {
            new global::g.xdic { { "type", "寺冈SM120" }, { "ip", "127.0.0.21" }, { "plufile", ls_plu } },
            new global::g.xdic { { "type", "顶尖" }, { "ip", "127.0.0.22" }, { "plufile", ls_plu }, { "FormFile", ls_form } } };
        var win = new w_djform { Tag = items };
        var box = (System.Windows.Forms.RichTextBox)typeof(w_djform).GetField("richTextBox1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(win);
        var threads = new HashSet<int>();
        box.TextChanged += (s, e) => threads.Add(Thread.CurrentThread.ManagedThreadId);
        win.ShowDialog();
        Assert.Equal(new[] { Thread.CurrentThread.ManagedThreadId }, threads);
        Assert.Contains("127.0.0.21: 1 plu sent with plu_template.json", box.Text);
        Assert.Contains($"-b NOTE1 -n \"{ls_form}note1\"", box.Text);
        Assert.Contains($"-b NOTE4 -n \"{ls_form}note4\"", box.Text);
        Assert.Contains($": -h 127.0.0.22 -t Down -b NOTE4 -n {ls_form}note4 -f Ansi\r\n", box.Text);
        Assert.All(items, item => Assert.Equal("0", item.GetString("RetCode")));
        // A window the user closes while it sends: the upload thread ends after its pause without
        // ending the program. The test host lets a thread's exception pass, so a program shows it.
        File.WriteAllText(Path.Combine(NoName.ApplicationPath, "djclose.cs"), @"using System.Collections.Generic; using System.Windows.Forms;
class P { static void Main(string[] a) {
    var win = new Jalmevik.Forest.solriVia.w_djform { Tag = new List<g.xdic> { new g.xdic { { ""type"", ""顶尖"" }, { ""ip"", ""127.0.0.23"" }, { ""plufile"", a[0] } } } };
    var timer = new Timer { Interval = 500 };
    timer.Tick += (s, e) => { timer.Stop(); win.Close(); };
    timer.Start();
    win.ShowDialog();
    System.Threading.Thread.Sleep(3000);
} }");
        Process.Start(new ProcessStartInfo("mcs", "-r:solriVia.exe -r:Jalmevik.dll -r:System.Windows.Forms.dll djclose.cs") { WorkingDirectory = NoName.ApplicationPath, UseShellExecute = false }).WaitForExit();
        var run = Process.Start(new ProcessStartInfo("mono", $"djclose.exe \"{ls_plu}\"") { WorkingDirectory = NoName.ApplicationPath, UseShellExecute = false });
        run.WaitForExit();
        Assert.Equal(0, run.ExitCode);
    }

    [Fact]
    public void DjexeRunsPluExeOnThePluFileOrLink32OnTheLinkFile()
    {
        string ls_plu = Path.Combine(NoName.ApplicationPath, "plu_sent.txt"), ls_link = Path.Combine(NoName.ApplicationPath, "link_sent.txt");
        File.Delete(ls_plu);
        File.Delete(ls_link);
        string ls_ini = $"PluFile={NoName.ApplicationPath}/dj_plu.txt\r\nBin={NoName.ApplicationPath}\\plu.exe\r\n";
        Transfer(ls_ini, "21", "顶尖(旧)", "127.0.0.21", "22", "顶尖(旧)", "127.0.0.22");
        for (int i = 0; i < 50 && !File.Exists(ls_plu); i++) Thread.Sleep(100);
        string[] lines = File.ReadAllLines(ls_plu);
        Assert.Equal(6, lines.Length);
        Assert.Equal("0\t苹果\t1\t100001\t22\t990\t4\t2\t0.000\t3\t0\t0.000\t5\t0\t0\t0\t0\t0\t", lines[0]);
        Assert.Equal(lines[0], lines[3]);
        Assert.Equal("", Lastdate("21"));
        File.WriteAllText(Path.Combine(NoName.ApplicationPath, "dj.lnk"), "127.0.0.21\r\n");
        Transfer(ls_ini + $"Link={NoName.ApplicationPath}/dj.lnk\r\n", "21", "顶尖(旧)", "127.0.0.21");
        for (int i = 0; i < 50 && !File.Exists(ls_link); i++) Thread.Sleep(100);
        Assert.Equal("127.0.0.21", File.ReadAllText(ls_link).Trim());
    }

    // With 商品编号, a code shorter than 7 characters is taken left-padded with zeros.
    [Fact]
    public void DjexeTakesAShortCodeByProductCode()
    {
        ForestServerFixture.RootExecute(@"insert into tool_scales.commodity(corpid,code,name,unit,spell,sort,provider,jjfs,price,memprice,keepday,state) values('C1','20044','梨','斤','l','01','P1',0,3.00,0,2,'正常');
            insert into tool_scales.sell_data(corpid,organ,depart,code,price) values('C1','T01','D1','20044',3.00); insert into tool_scales.sh_tld(code,plu,zh) values('20044',4,1);");
        try
        {
            string ls_plu = Path.Combine(NoName.ApplicationPath, "dj_short.txt");
            var traffic = new objtraffic_djexe() { zg = new HttpConnection(), OrganCode = "T01", hjtm_fs = "商品编号", PluFile = ls_plu };
            Assert.True(traffic.zg.Connect("127.0.0.1", fixture.Port));
            traffic.scales.Add(new str_scale() { code = "21", type = "顶尖(旧)", ipaddress = "127.0.0.21" });
            traffic.StartTraffic();
            Assert.Contains("0\t梨\t4\t020044\t22\t300\t", File.ReadAllText(ls_plu));
        }
        finally
        {
            ForestServerFixture.RootExecute("delete from tool_scales.commodity where code='20044'; delete from tool_scales.sell_data where code='20044'; delete from tool_scales.sh_tld where code='20044';");
        }
    }

    [Fact]
    public void BlsScalesGetThePluFileThroughMuabls()
    {
        var w = Transfer("", "31", "佰伦斯", "127.0.0.21", "32", "佰伦斯", "127.0.0.22");
        string[] lines = File.ReadAllLines(Path.Combine(NoName.ApplicationPath, "BLS_127.0.0.22.plu"));
        Assert.Equal(3, lines.Length);
        Assert.Equal("1\t100001\t2\t苹果\t9.90\t22\t3\t1\t0\t0", lines[0]);
        Assert.Equal(lines, File.ReadAllLines(Path.Combine(NoName.ApplicationPath, "BLS_127.0.0.21.plu")));
        string ini = File.ReadAllText(Path.Combine(NoName.ApplicationPath, "BLSConfig.ini"));
        Assert.Contains("IPAddress=127.0.0.21,127.0.0.22", ini);
        Assert.Contains("Result=0", ini);
        Assert.Equal("1", Fresh("31"));
        Assert.Equal("1", Fresh("32"));
    }

    [Fact]
    public void BlsaiPostsGoodsAndExtraTextAsCsv()
    {
        foreach (string file in Directory.GetFiles(ScaleToolFixture.HttpDir)) File.Delete(file);
        Transfer("", "41", "百伦斯AI", "127.0.0.21", "42", "百伦斯AI", "127.0.0.22", "43", "百伦斯AI", "127.0.0.29");
        string[] goods = File.ReadAllLines(Path.Combine(ScaleToolFixture.HttpDir, "127.0.0.22_2405_table_goods.txt"));
        Assert.Equal(4, goods.Length);
        Assert.StartsWith("goodsid,goodsname,unit,spell,", goods[0]);
        Assert.StartsWith("1,苹果,斤,PG,", goods[1]);
        Assert.All(goods, line => Assert.Equal(39, line.Split(',').Length));
        Assert.EndsWith("{\"code\": 0, \"count\": 3}", File.ReadAllText(Path.Combine(NoName.ApplicationPath, "logs", "blsai-41.txt")));
        string extra = File.ReadAllText(Path.Combine(ScaleToolFixture.HttpDir, "127.0.0.21_2405_table_extra_text.txt"));
        Assert.Contains("extra_no,deptid,groupid,text1,text2,text3,text4" + Environment.NewLine + "1,0,0,产地:山东,等级:一级.特,,\r\n", extra);
        Assert.Equal("1", Fresh("41"));
        Assert.Equal("1", Fresh("42"));
        Assert.Equal("", Lastdate("43"));
    }

    [Fact]
    public void RxPostsThePluListToEachScale()
    {
        foreach (string file in Directory.GetFiles(ScaleToolFixture.HttpDir)) File.Delete(file);
        var w = Transfer("", "51", "融讯", "127.0.0.21", "52", "融讯", "127.0.0.22", "53", "融讯", "127.0.0.29");
        var body = global::g.xjson.to_object(File.ReadAllText(Path.Combine(ScaleToolFixture.HttpDir, "127.0.0.21_11071_plu_send.txt"))) as global::g.xdic;
        var plulist = (body["plulist"] as object[]).Cast<global::g.xdic>().ToList();
        Assert.Equal(3, plulist.Count);
        Assert.Equal("100001", plulist[0].GetString("barcode"));
        Assert.Equal("00001", plulist[0].GetString("sGoodsId"));
        Assert.Equal("9.90", plulist[0].GetString("price"));
        Assert.Equal("3", plulist[0].GetString("goodsType"));
        Assert.Equal("个", plulist[2].GetString("sGoodsUnit"));
        Assert.True(File.Exists(Path.Combine(ScaleToolFixture.HttpDir, "127.0.0.22_11071_plu_send.txt")));
        Assert.Contains("51:传输成功！", w.textBox1.Text);
        Assert.Equal("1", Fresh("51"));
        Assert.Equal("1", Fresh("52"));
        Assert.DoesNotContain("53:传输成功！", w.textBox1.Text);
        Assert.Equal("0", Fresh("53"));
    }
}
