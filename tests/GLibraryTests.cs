/*
 * Exercises the library through its example host. This covers the ustpc request client against a
 * tcpslistener serving gservice.hello_server, the example's page server under mono-service, a
 * tcphttps subclass, netlog with its netlogbox viewer, and the ServiceStatusBox panel. Servers run
 * in-process on ports from FreePort, or as separate processes. Until pumps WinForms messages while
 * polling, so controls and timers keep working during waits. Every test stops what it started in a
 * finally block, because netlog is driven through static calls and a listener left running would
 * hold its port.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using g;
using Xunit;

/// <summary>
/// The g library through the example host examples/gservice (one class, so the tests run one at a time).
/// </summary>
public class GLibraryTests
{
    /// <summary>
    /// The example host is expected beside the test binary.
    /// </summary>
    static string ExampleExe => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gservice.exe");

    /// <summary>
    /// Asks the OS for a free loopback port by binding to 0, then releases it for the server to
    /// take.
    /// </summary>
    static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>
    /// Polls done every 20 ms for up to the given seconds, running Application.DoEvents between
    /// tries. It returns silently on timeout, so callers assert the outcome afterwards.
    /// </summary>
    static void Until(Func<bool> done, int seconds = 10)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (!done() && DateTime.Now < end)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }

    [Fact]
    public void UstpCallGetsResultOrServerError()
    {
        int port = FreePort();
        var listener = new tcpslistener<gservice.hello_server>();
        listener.Start(port);
        try
        {
            var c = new ustpc("127.0.0.1", port);
            // The first call may come before the listener accepts, so it is retried until it
            // succeeds; hello with glib answers hello, glib.
            Until(() => c.getstringres("hello", "glib"));
            Assert.Equal("hello, glib", c.Response.Result);

            // Builds the request by hand, with command greet, target t1 and one parameter, and the
            // response echoes the target back.
            c.Request.New("greet", "t1");
            c.Request.Set("name", "ustp");
            Assert.True(c.getstringres(), c.ErrorText);
            Assert.Equal("hello, ustp", c.Response.Result);
            Assert.Equal("t1", c.Response.Get("target"));

            // An empty name makes the server fail with the general error code and its own message
            // text.
            Assert.False(c.getstringres("hello", ""));
            Assert.Equal((int)tcpcs_error_code.general, c.ErrorCode);
            Assert.Equal("name is empty.", c.ErrorText);

            Assert.False(c.getstringres("nothing"));
            // An unknown command gives the library's title for unknown_command followed by the
            // numeric code 8 in parentheses.
            Assert.Equal(xapi.get_title(tcpcs_error_code.unknown_command) + " (错误码: 8)", c.ErrorText);
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public void UstpKeepaliveAndDirectFailWhenServerClosesOrRejects()
    {
        // A raw listener plays the server, so the test controls exactly which bytes come back and
        // when the connection closes.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        var listener = new tcpslistener<gservice.hello_server>();
        // one connection: answers the first request header, then closes
        Func<byte[], Thread> serve = answer =>
        {
            // Reads up to two bytes of the request, sends the given answer and closes the socket.
            var t = new Thread(() => { using (var s = l.AcceptSocket()) { s.Receive(new byte[2]); s.Send(answer); } });
            t.Start();
            return t;
        };
        try
        {
            // after the server closes, the next call's read fails, the one after that its send
            foreach (bool direct in new[] { false, true })
            {
                // The first call gets the answer 5, 0 and succeeds; the thread then closes the
                // socket, so the two calls after it fail.
                var t = serve(new byte[] { 5, 0 });
                var c = new ustpc("127.0.0.1", port);
                Assert.True(c.keepalive(), c.ErrorText);
                t.Join();
                Assert.False(direct ? c.use_direct() : c.keepalive());
                Assert.False(direct ? c.use_direct() : c.keepalive());
            }

            // The same answer with 0xff as its second byte makes use_direct fail with the general
            // error code.
            serve(new byte[] { 5, 0xff });
            var d = new ustpc("127.0.0.1", port);
            Assert.False(d.use_direct());
            Assert.Equal((int)tcpcs_error_code.general, d.ErrorCode);

            // the server restarts: a call with two tries connects again when its send fails
            var t2 = serve(new byte[] { 5, 0 });
            // try_getres_times 2 lets a call reconnect once. The second keepalive fails because
            // the raw server has closed. Once the real listener takes the same port, getstringres
            // succeeds on its retry.
            var r = new ustpc("127.0.0.1", port) { try_getres_times = 2 };
            Assert.True(r.keepalive(), r.ErrorText);
            t2.Join();
            Assert.False(r.keepalive());
            l.Stop();
            listener.Start(port);
            // Gives the restarted listener time to begin accepting.
            Thread.Sleep(500);
            Assert.True(r.getstringres("hello", "again"), r.ErrorText);
        }
        finally
        {
            l.Stop();
            listener.Stop();
        }
    }

    [Fact]
    public void ListenerOnPortInUseStops()
    {
        var listener = new tcpslistener<gservice.hello_server>();
        // Port 0 makes the helper hold a free port and then start the listener on that same port.
        AssertStopsOnTakenPort(0, port => listener.Start(port), listener.Stop);
    }

    [Fact]
    public void ServiceUnderMonoServiceServesPageAndStaticFile()
    {
        string lockfile = "/tmp/gservice_http.lock";
        // mono-service runs the example as gservice_http with lock file lockfile, whose contents
        // the finally block passes to kill.
        var psi = new ProcessStartInfo("mono-service", "-n:gservice_http -l:" + lockfile + " " + ExampleExe) { UseShellExecute = false };
        psi.EnvironmentVariables.Remove("MONO_IOMAP");
        Process.Start(psi).WaitForExit();
        try
        {
            var web = new WebClient();
            string page = null;
            // Polls the fixed port 7382 until the page answers, ignoring WebException while the
            // service starts.
            Until(() => { try { page = web.DownloadString("http://127.0.0.1:7382/gservice/hello.zop"); } catch (WebException) { } return page != null; });
            Assert.Contains("<h1>hello</h1>", page);
            // A static file comes back unchanged with type text/css, and an unknown .zop page
            // gives 404.
            Assert.Equal("body { color: #333; }\n", web.DownloadString("http://127.0.0.1:7382/site.css"));
            Assert.Equal("text/css", web.ResponseHeaders["Content-Type"]);
            var ex = Assert.Throws<WebException>(() => web.DownloadString("http://127.0.0.1:7382/gservice/none.zop"));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)ex.Response).StatusCode);
        }
        finally
        {
            if (File.Exists(lockfile)) Process.Start("kill", File.ReadAllText(lockfile).Trim()).WaitForExit();
            // Waits up to 10 seconds for the lock file to disappear before the test ends.
            Until(() => !File.Exists(lockfile));
        }
    }

    /// <summary>
    /// A page server: /ok shows the X-Empty header in brackets, /403 is refused, any other path fails.
    /// </summary>
    public class test_https : tcphttps
    {
        protected override void OnRequest()
        {
            if (Request.Url == "/ok") Response.Write("[" + Request.Headers["X-Empty"] + "]");
            else if (Request.Url == "/403") throw new http_ex(403);
            else throw new InvalidOperationException("page failed");
        }
    }

    [Fact]
    public void HttpServerAnswersEmptyHeaderRefusalAndFailingPage()
    {
        int port = FreePort();
        var listener = new tcpslistener<test_https>();
        listener.Start(port);
        // Sends one raw request head and reads until the server closes the connection. A refused
        // connection returns null so that Until can retry.
        Func<string, string> get = head =>
        {
            try
            {
                using (var tc = new TcpClient("127.0.0.1", port))
                {
                    var b = System.Text.Encoding.ASCII.GetBytes(head + "\r\n\r\n");
                    tc.GetStream().Write(b, 0, b.Length);
                    return new StreamReader(tc.GetStream()).ReadToEnd();
                }
            }
            catch (SocketException) { return null; }
        };
        try
        {
            string res = null;
            // X-Empty is sent with nothing after its colon; the request must still succeed and the
            // page writes [].
            Until(() => (res = get("GET /ok HTTP/1.1\r\nX-Empty:")) != null);
            Assert.StartsWith("HTTP/1.1 200 OK\r\n", res);
            Assert.EndsWith("\r\n\r\n[]", res);
            // Throwing http_ex(403) becomes a 403 status line.
            Assert.StartsWith("HTTP/1.1 403 Forbidden\r\n", get("GET /403 HTTP/1.1"));
            // Any other exception becomes a 500 whose body is the status text.
            res = get("GET /fail HTTP/1.1");
            Assert.StartsWith("HTTP/1.1 500 Internal Server Error\r\n", res);
            Assert.EndsWith("\r\n\r\n500 Internal Server Error", res);
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public void NetlogLinesShowInNetlogbox()
    {
        int port = FreePort();
        // netlog serves log lines on this port, and the box connects to it and shows what arrives.
        netlog.Start(port);
        var form = new Form();
        var box = new netlogbox();
        form.Controls.Add(box);
        form.Show();
        try
        {
            box.Start(string.Empty, port);
            // Waits for the connected status and for ++++ to show in the text before logging.
            Until(() => box.ConnectStatus == netlogbox_connect_status.connected && box.Text.Contains("++++"));
            xlog.write(xloglevel.warn, "line for {0}", "netlogbox");
            Until(() => box.Text.Contains("line for netlogbox"));
            // A warn-level line appears with the WRN tag.
            Assert.Contains(" WRN line for netlogbox", box.Text);

            // a burst of lines: each frame arrives whole, once and in order
            for (int i = 0; i < 300; ++i)
                xlog.write(xloglevel.info, "burst line {0:D3} end", i);
            // Waits for the last line, then checks each of the 300 in order starting after the
            // previous match.
            Until(() => box.Text.Contains("burst line 299 end"));
            int at = 0;
            for (int i = 0; i < 300; ++i)
            {
                string line = string.Format(" INF burst line {0:D3} end\n", i);
                int next = box.Text.IndexOf(line, at);
                Assert.True(next >= at, "missing or out of order: " + line);
                at = next + line.Length;
            }
            // No frame may be misread, which would show as unknown type, and each of the 300 lines
            // appears exactly once.
            Assert.DoesNotContain("unknown type", box.Text);
            Assert.Equal(300, box.Text.Split(new[] { "burst line" }, StringSplitOptions.None).Length - 1);
        }
        finally
        {
            box.Stop();
            netlog.Stop();
            form.Dispose();
        }
    }

    [Fact]
    public void NetlogTakesClientsWhileLoggingAndGivesUpOnTakenLastPort()
    {
        // clients connect while lines are logged
        int port = FreePort();
        netlog.Start(port);
        Exception error = null;
        bool done = false;
        // Logs up to 5000 debug lines while clients keep connecting; any exception is kept and
        // asserted null afterwards.
        var writer = new Thread(() =>
        {
            try { for (int i = 0; i < 5000 && !done; ++i) xlog.write(xloglevel.debug, "pool line"); }
            catch (Exception ex) { error = ex; }
        });
        var clients = new System.Collections.Generic.List<TcpClient>();
        try
        {
            // The first connection is retried until netlog accepts, and then 40 more connect while
            // the writer runs.
            Until(() => { try { clients.Add(new TcpClient("127.0.0.1", port)); } catch (SocketException) { } return clients.Count > 0; });
            writer.Start();
            for (int i = 0; i < 40; ++i)
                clients.Add(new TcpClient("127.0.0.1", port));
        }
        finally
        {
            // Setting done ends the writer early so that Join returns promptly.
            done = true;
            writer.Join();
            foreach (var c in clients) c.Close();
            netlog.Stop();
        }
        Assert.Null(error);

        // the last port is taken: netlog gives up and stops
        AssertStopsOnTakenPort(65535, port => netlog.Start(port, -1), netlog.Stop);
    }

    [Fact]
    public void ServiceStatusBoxListsTheExampleServices()
    {
        // The panel reads the entry assembly, so the example runs as the entry of its own domain
        // (left loaded: unloading a domain that ran Mono's WinForms can hang).
        var domain = AppDomain.CreateDomain("gservice", null, AppDomain.CurrentDomain.BaseDirectory, null, false);
        // DoCallBack starts the watcher thread in the new domain before ExecuteAssembly runs the
        // example there. ExecuteAssembly returns once the watcher clicks Exit, and the rows come
        // back through the domain's data slot.
        domain.DoCallBack(ReadPanelThenExit);
        domain.ExecuteAssembly(ExampleExe);
        // Each row is three columns joined by |, and each row ends with ;.
        Assert.Equal("gservice_ustp|gservice ustp|not installed yet;gservice_http|gservice http|not installed yet;", domain.GetData("rows"));
    }

    [Fact]
    public void ServiceStatusBoxHidesOnUserCloseAndClosesOnShutdown()
    {
        using (var box = new ServiceStatusBox())
        {
            // OnFormClosing is protected, so it is invoked through reflection, once with a user
            // close and once with a shutdown close.
            var closing = typeof(Form).GetMethod("OnFormClosing", BindingFlags.Instance | BindingFlags.NonPublic);
            var user = new FormClosingEventArgs(CloseReason.UserClosing, false);
            var shutdown = new FormClosingEventArgs(CloseReason.WindowsShutDown, false);
            closing.Invoke(box, new object[] { user });
            closing.Invoke(box, new object[] { shutdown });
            // A user close is cancelled, leaving the box open, while a shutdown close goes
            // through.
            Assert.True(user.Cancel);
            Assert.False(shutdown.Cancel);
        }
    }

    /// <summary>
    /// Holds the port (0: a free one), starts the server on it, and checks that its Stop returns.
    /// </summary>
    static void AssertStopsOnTakenPort(int port, Action<int> start, Action stop)
    {
        // IPAddress.Any holds the port on every interface, so the server's own bind on it fails.
        var l = new TcpListener(IPAddress.Any, port);
        l.Start();
        try
        {
            start(((IPEndPoint)l.LocalEndpoint).Port);
            // Gives the server half a second to meet the bind failure before Stop is tried.
            Thread.Sleep(500);
            // Stop runs on a background thread so that a hang fails the test after 5 seconds
            // instead of blocking the run.
            var stopping = new Thread(() => stop()) { IsBackground = true };
            stopping.Start();
            Assert.True(stopping.Join(5000), "Stop hangs");
        }
        finally
        {
            l.Stop();
        }
    }

    /// <summary>
    /// Reads a private instance field through reflection.
    /// </summary>
    static object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

    /// <summary>
    /// Waits in the example's domain for the panel, keeps its rows, then leaves through the tray menu's Exit.
    /// </summary>
    static void ReadPanelThenExit()
    {
        new Thread(() =>
        {
            Form box = null;
            // Polls every 50 ms until the panel exists and has a window handle, since Invoke needs
            // one.
            while (box == null || !box.IsHandleCreated)
            {
                Thread.Sleep(50);
                foreach (Form f in Application.OpenForms) if (f is ServiceStatusBox) box = f;
            }
            string rows = "-;";
            // -; marks an empty list, so the loop runs until the panel has filled its rows.
            while (rows.Contains("-;"))
            {
                Thread.Sleep(50);
                // The ListView items are read on the panel's own UI thread through Invoke.
                rows = (string)box.Invoke((Func<string>)(() =>
                {
                    string text = string.Empty;
                    foreach (ListViewItem item in ((ListView)Field(box, "ServiceList")).Items)
                        text += item.Text + "|" + item.SubItems[1].Text + "|" + item.SubItems[2].Text + ";";
                    return text.Length == 0 ? "-;" : text;
                }));
            }
            // The rows go into this domain's data, where the test reads them after ExecuteAssembly
            // returns.
            AppDomain.CurrentDomain.SetData("rows", rows);
            // Clicking Exit ends the example, which lets ExecuteAssembly return.
            box.Invoke((Action)(() => ((ToolStripMenuItem)Field(box, "ExitMenuItem")).PerformClick()));
        }) { IsBackground = true }.Start();
    }
}
