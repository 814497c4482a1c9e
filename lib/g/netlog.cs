/*
 * Publishes log output over TCP and shows it in a Windows Forms console. The static netlog
 * instance binds the first free port in a range on a pool thread and accepts clients there. It
 * subscribes to xlog.on_write, so each log record is framed as a zero type byte, a level byte and
 * a string, then sent asynchronously to every enabled client. A second pool thread reads from the
 * clients to detect disconnects. netlogbox is the receiving side: it connects, retries every
 * RetryInterval seconds, parses the same frames and prints those whose level is in PrintLevel.
 * ConsoleBox marshals printing to the UI thread, and ConsoleLogBox colors each line by level.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace g {
    /// <summary>
    /// The constructor is protected, so instances come only from the static Start, which keeps a
    /// single shared instance.
    /// </summary>
    public class netlog
    {
        /// <summary>
        /// Used both as the listen backlog and as the initial capacity of the client pool.
        /// </summary>
        const int _default_back_log = 3;
        /// <summary>
        /// Stop clears this field, so the next Start builds a fresh instance. Start reuses an
        /// existing instance only when its worker has already exited.
        /// </summary>
        static netlog _netlog = null;

        /// <summary>
        /// Written only by the worker thread after a successful bind. It keeps the default 0, or an
        /// earlier run's port, until then.
        /// </summary>
        public static int Port { get; protected set; }

        protected netlog() { }
        /// <summary>
        /// For an instance that never started, _exited is still true, so stop returns at once.
        /// </summary>
        ~netlog() { stop(); }

        public static void Start(int port)
        {
            Start(port, 1);
        }

        /// <summary>
        /// A portrangecount of -1 means every port from baseport up to IPEndPoint.MaxPort. The call
        /// throws while an earlier worker has not yet set _exited.
        /// </summary>
        public static void Start(int baseport, int portrangecount)
        {
            if (_netlog != null && _netlog._exited == false)
                throw new InvalidOperationException("服务已经启动。");

            if (_netlog == null)
            {
                _netlog = new netlog();
            }

            _netlog.start(baseport, portrangecount);
        }

        /// <summary>
        /// Blocks until the worker has cleaned up, then drops the instance.
        /// </summary>
        public static void Stop()
        {
            if (_netlog == null)
                return;
            _netlog.stop();
            _netlog = null;
        }

        /// <summary>
        /// Pool entries are reused, never removed. enabled marks a slot in use, and ms is that
        /// client's scratch buffer for outgoing frames.
        /// </summary>
        private class socketinfo
        {
            public bool enabled { get; set; }
            public Socket socket { get; set; }
            public MemoryStream ms { get; set; }
        }

        Socket _listen_socket = null;
        List<socketinfo> _client_pool = new List<socketinfo>(_default_back_log);
        /// <summary>
        /// Both flags are shared with pool threads. _pending_exit asks the loops to finish; _exited
        /// reports that the accept thread has released its sockets. _exited starts true so that
        /// stopping an idle instance does not wait.
        /// </summary>
        volatile bool _pending_exit = false;
        volatile bool _exited = true;
        /// <summary>
        /// One frame buffer reused for every record. The locker guards it and also guards changes
        /// to the pool, which other threads iterate.
        /// </summary>
        MemoryStream _msboardcast = new MemoryStream();
        object _boardcast_locker = new object();

        /// <summary>
        /// Only checks arguments; binding happens later on the pool thread, so bind failures are
        /// logged rather than thrown. Example: baseport 8000 with count 10 covers 8000-8009, and is
        /// rejected only if 8009 exceeded MaxPort.
        /// </summary>
        public void start(int baseport, int portrangecount)
        {
            if (baseport < 1 || baseport > IPEndPoint.MaxPort)
                throw new ArgumentOutOfRangeException("baseport");

            if ((portrangecount < 1 && portrangecount != -1) || (baseport + portrangecount - 1 > IPEndPoint.MaxPort))
                throw new ArgumentOutOfRangeException("portrangecount");

            ThreadPool.QueueUserWorkItem(work_thread, new object[] { baseport, portrangecount });
        }

        /// <summary>
        /// Spins without sleeping until the worker sets _exited.
        /// </summary>
        public void stop()
        {
            _pending_exit = true;
            while (!_exited)
            {
            }
        }

        /// <summary>
        /// Accept loop. It owns the listen socket from bind to close, and sets _exited only after
        /// everything is released.
        /// </summary>
        void work_thread(object state)
        {
            // A second worker on the same instance would find the first one's listen socket here.
            if (_listen_socket != null)
                throw new Exception();

            _pending_exit = false;
            _exited = false;
            _listen_socket = xapi.create_tcp_socket();

            var args = (object[])state;
            int baseport = (int)args[0];
            int portrangecount = (int)args[1];

            IPEndPoint localep = new IPEndPoint(IPAddress.Any, baseport);
            int maxport = portrangecount == -1 ? IPEndPoint.MaxPort : baseport + portrangecount - 1;

            // Tries each port in turn. Example: baseport 8000 with count 3, where 8000 and 8001
            // are in use, ends bound to 8002 with Port = 8002. If 8002 were also in use, baseport
            // becomes 8003, which exceeds maxport and ends the loop.
            while (baseport <= maxport) {
                try
                {
                    _listen_socket.Bind(localep);
                    Port = baseport;
                }
                catch (System.Net.Sockets.SocketException ex)
                {
                    // 其他错误时不再尝试后面的端口
                    if (ex.SocketErrorCode != SocketError.AddressAlreadyInUse)
                        baseport = maxport;
                    // For errors other than AddressAlreadyInUse, baseport was set to maxport, so
                    // this increment pushes it past the range and the loop exits at its test.
                    if (++baseport <= maxport)
                    {
                        localep = new IPEndPoint(IPAddress.Any, baseport);
                    }
                    continue;
                }

                break;
            }

            // 范围内没有空闲的端口 (如同一端口上已有另一个服务的 netlog), 或绑定出错
            if (baseport > maxport)
            {
                // args[0] holds the original base port, because baseport has been advanced by now.
                xlog.write(xloglevel.warn, "netlog: no free port in {0}-{1}.", args[0], maxport);
                xapi.close_socket(_listen_socket, true);
                _listen_socket = null;
                _exited = true;
                return;
            }

            _listen_socket.Listen(_default_back_log);
            // Every xlog.write from then on is broadcast, including those issued by this class.
            xlog.on_write += boardcast_event;

            // The read-checking thread lives exactly as long as this loop, since both stop on
            // _pending_exit.
            ThreadPool.QueueUserWorkItem(check_thread);

            while (!_pending_exit)
            {
                // A readable listen socket means a pending connection. The 1 ms sleep keeps the
                // idle loop from spinning.
                if (!_listen_socket.Poll(1, SelectMode.SelectRead))
                {
                    Thread.Sleep(1);
                    continue;
                }

                socketinfo si = null;

                // Reuses the first free slot, keeping its MemoryStream. New slots are added under
                // the broadcast lock because boardcast_event and check_thread iterate the pool
                // under that lock.
                foreach (socketinfo i in _client_pool)
                {
                    if (!i.enabled)
                    {
                        si = i;
                        break;
                    }
                }

                if (si == null)
                {
                    si = new socketinfo();
                    si.ms = new MemoryStream();
                    lock (_boardcast_locker)
                        _client_pool.Add(si);
                }

                // Poll reported a pending connection, so Accept returns without waiting for a new
                // client.
                si.socket = _listen_socket.Accept();
                si.enabled = true;

                // Because enabled is already set, this notice is also broadcast to the client just
                // accepted.
                xlog.write(xloglevel.notice, "++++ {0}", si.socket.RemoteEndPoint);
            }

            // Closes the clients, unsubscribes from the log and closes the listener before setting
            // _exited, so stop() returns only after cleanup.
            foreach (socketinfo i in _client_pool)
            {
                if (!i.enabled)
                    continue;
                xapi.close_socket(i.socket);
                i.enabled = false;
            }

            xlog.on_write -= boardcast_event;
            xapi.close_socket(_listen_socket, true);
            _listen_socket = null;
            _exited = true;
        }

        /// <summary>
        /// Each pass copies the enabled sockets under the lock, keeps those that are readable, and
        /// reads from them. A read of 0 bytes (an orderly close) or an exception disables that
        /// client's pool entry.
        /// </summary>
        void check_thread(object state)
        {
            var socketlist = new System.Collections.ArrayList();
            var recv_buffer = new byte[4096];

            while (!_pending_exit)
            {
                Thread.Sleep(1);
                
                socketlist.Clear();

                lock (_boardcast_locker)
                {
                    foreach (socketinfo i in _client_pool)
                    {
                        if (!i.enabled)
                            continue;
                        socketlist.Add(i.socket);
                    }
                }

                if (socketlist.Count == 0)
                    continue;

                try
                {
                    // Select shrinks socketlist in place to the readable sockets. A zero timeout
                    // makes it return immediately.
                    Socket.Select(socketlist, null, null, 0);
                }
                catch (Exception ex)
                {
                    xlog.write(xloglevel.error, "select error: {0}", xerr.get_ex_text(ex));
                    continue;
                }

                for (int i = 0; i < socketlist.Count; ++i)
                {
                    var s = socketlist[i] as Socket;

                    int n = 0;
                    Exception recv_ex = null;

                    try
                    {
                        n = s.Receive(recv_buffer);
                    }
                    catch (Exception ex)
                    {
                        recv_ex = ex;
                    }

                    // The pool entry is found by socket reference.
                    if (n == 0 || recv_ex != null)
                    {
                        lock (_boardcast_locker)
                        {
                            foreach (socketinfo i2 in _client_pool)
                            {
                                if (object.ReferenceEquals(i2.socket, s))
                                {
                                    lock (i2)
                                    {
                                        i2.enabled = false;
                                        if (recv_ex != null)
                                            xlog.write(xloglevel.warn, "recv error: {0}", xerr.get_ex_text(recv_ex));
                                        // The entry is already disabled, so this notice goes to
                                        // the other clients but not to the one leaving.
                                        xlog.write(xloglevel.notice, "---- {0}", i2.socket.RemoteEndPoint);
                                    }
                                    break;
                                }
                            }
                        }
                        continue;
                    }

                    Console.WriteLine("recv {0}", n);

                    // Only a 4-byte read whose first three bytes match is logged; any other
                    // received data is counted on the console and discarded.
                    if (n == 4)
                    {
                        if( recv_buffer[0] == 2
                            && recv_buffer[1] == 0 
                            && recv_buffer[2] == 1 )
                        {
                            xlog.write(xloglevel.notice, "{0} todo", s.RemoteEndPoint);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on whatever thread calls xlog.write. The frame is built once and copied into each
        /// client's ms. ToArray gives each BeginSend its own array, so the shared buffers can be
        /// rewritten for the next record while sends are pending.
        /// </summary>
        void boardcast_event(object sender, xlogwriteeventargs ea)
        {
            lock (_boardcast_locker)
            {
                _msboardcast.SetLength(0);
                _msboardcast.WriteByte(0);
                // The level travels as a single byte; netlogbox reads it back with ReadByte and
                // casts it.
                _msboardcast.WriteByte((byte)ea.level);
                xapi.write_string_x2(_msboardcast, ea.text);

                foreach (socketinfo si in _client_pool)
                {
                    if (!si.enabled)
                        continue;

                    si.ms.SetLength(0);
                    _msboardcast.Position = 0;
                    _msboardcast.CopyTo(si.ms);
                    Byte[] buf = si.ms.ToArray();

                    try
                    {
                        si.socket.BeginSend(
                        buf, 0, (int)si.ms.Length, SocketFlags.None,
                        (ar) =>
                        {
                            // AsyncState is the socketinfo passed as BeginSend's last argument, so
                            // a failed send disables the right client.
                            var si2 = ar.AsyncState as socketinfo;
                            try
                            {
                                si2.socket.EndSend(ar);
                            }
                            catch (SocketException ex)
                            {
                                si2.enabled = false;
                                xlog.write(xloglevel.warn, "**** {0} ({1})", si2.socket.RemoteEndPoint, ex.SocketErrorCode);
                                return;
                            }
                        },
                        si);
                    }
                    catch (Exception ex)
                    {
                        // A send that fails at once disables the client the same way an
                        // asynchronous failure does.
                        si.enabled = false;
                        xerr.save_exception(ex, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Filled only when Connected is raised; Disconnected receives empty arguments.
    /// </summary>
    public class netlogboxeventargs : EventArgs
    {
        public string RemoteEP { get; set; }
        public string LocalEP { get; set; }
    }

    /// <summary>
    /// Receiving side. A dedicated thread connects to a netlog server and prints the frames it
    /// sends.
    /// </summary>
    public class netlogbox : ConsoleLogBox
    {
        public event EventHandler<netlogboxeventargs> Connected = null;
        public event EventHandler<netlogboxeventargs> Disconnected = null;

        public string Host { get; set; }
        public int Port { get; set; }
        /// <summary>
        /// Moves from connecting to connected to disconnected. Stop sets disconnecting, which the
        /// worker's loops check.
        /// </summary>
        public netlogbox_connect_status ConnectStatus { get; protected set; }

        /// <summary>
        /// Used as a flags mask: a frame is printed only when PrintLevel.HasFlag(level) is true.
        /// </summary>
        public xloglevel PrintLevel
        {
            get { return _my_log_level; }
            set { _my_log_level = value; }
        }
        
        /// <summary>
        /// In seconds; the worker sleeps RetryInterval * 1000 ms between failed connects.
        /// </summary>
        public int RetryInterval
        {
            get { return _retry_interval; }
            set { _retry_interval = value; }
        }

        Socket _socket = null;
        xloglevel _my_log_level = xloglevel.all;
        object _socket_write_locker = new object();
        int _retry_interval = 1;

        public
        netlogbox()
        {
            
        }

        public void Start()
        {
            Start(Host, Port);
        }

        /// <summary>
        /// A port of 0 is rejected, and an empty host means loopback. Every call starts a new
        /// worker thread.
        /// </summary>
        public void Start(string host, int port)
        {
            if (host == null)
                throw new ArgumentNullException("host");
            if (port == 0)
                throw new ArgumentException("未指定连接端口。", "port");

            if (host.Length == 0)
                host = "127.0.0.1";

            this.Host = host;
            this.Port = port;
            start_work_thread();
        }

        /// <summary>
        /// Does not wait. The worker sees the status between connect attempts or in the read loop,
        /// then raises Disconnected.
        /// </summary>
        public void Stop()
        {
            if (ConnectStatus != netlogbox_connect_status.disconnected)
            {
                ConnectStatus = netlogbox_connect_status.disconnecting;
            }
        }


        void start_work_thread()
        {
            Thread t = new Thread(start);
            t.Start();
        }

        void start()
        {
            // A background thread does not keep the process alive.
            Thread.CurrentThread.IsBackground = true;

            ConnectStatus = netlogbox_connect_status.connecting;

            _socket = xapi.create_tcp_socket();

            // A Stop issued during the retry sleep is seen only after the sleep ends, before the
            // next attempt.
            for(;;)
            {
                if (ConnectStatus == netlogbox_connect_status.disconnecting)
                    break;

                Print(xloglevel.info, "connecting {0}:{1}...", this.Host, this.Port);

                try
                {
                    _socket.Connect(this.Host, this.Port);
                }
                catch (System.Net.Sockets.SocketException ex)
                {
                    Print(xloglevel.error, "can not connect. ({0})", ex.SocketErrorCode);
                    Print(xloglevel.notice, "waiting {0} seconds for retrying...", this.RetryInterval);
                    Thread.Sleep(this.RetryInterval * 1000);
                    continue;
                }
                break;
            }

            if (ConnectStatus == netlogbox_connect_status.disconnecting)
            {
                ConnectStatus = netlogbox_connect_status.disconnected;
                Print(xloglevel.warn, "connection canceled.");
                if(Disconnected != null)
                    Disconnected(this, new netlogboxeventargs());
                return;
            }

            ConnectStatus = netlogbox_connect_status.connected;
            Print(xloglevel.notice, "connected.");

            // Connected and Disconnected are raised on the worker thread, not the UI thread.
            if (Connected != null)
                Connected(this, new netlogboxeventargs()
                {
                    LocalEP = _socket.LocalEndPoint.ToString(),
                    RemoteEP = _socket.RemoteEndPoint.ToString(),
                });

            NetworkStream ns = new NetworkStream(_socket);

            while (ConnectStatus != netlogbox_connect_status.disconnecting)
            {
                if (!_socket.Poll(1, SelectMode.SelectRead))
                {
                    Thread.Sleep(1);
                    continue;
                }

                int c = -1;

                try
                {
                    // ReadByte returns -1 at end of stream. On a SocketException c also stays -1,
                    // so the error ends the read loop. Other exceptions are rethrown and end the
                    // thread.
                    c = ns.ReadByte();
                }
                catch (Exception ex)
                {
                    var be = ex.GetBaseException();
                    if (be != null) ex = be;

                    if(ex is SocketException)
                    {
                        var se = ex as SocketException;
                        Print(xloglevel.error, "socket error: {0}", se.SocketErrorCode);
                    }
                    else
                    {
                        throw;
                    }
                }

                if (c == -1)
                    break;

                // A type byte of 0 is followed by a level byte and a string in the format
                // read_string_x2 reads. Any other first byte is reported, and the next byte is
                // taken as a new frame's type.
                if (c == 0)
                {
                    xloglevel level = (xloglevel)ns.ReadByte();
                    string text = xapi.read_string_x2(ns);
                    if(PrintLevel.HasFlag(level))
                        Print(level, text);
                    continue;
                }

                // Example: a stray byte 0x05 prints "unknown type: 05".
                Print(xloglevel.alert, "unknown type: {0:X2}", c);
            }

            xapi.close_socket(_socket);
            ConnectStatus = netlogbox_connect_status.disconnected;
            Print(xloglevel.notice, "socket closed.");
            if (Disconnected != null)
                Disconnected(this, new netlogboxeventargs());
        }

        void send(MemoryStream ms)
        {
            lock (_socket_write_locker)
            {
                // GetBuffer returns the underlying array, which may be longer than the written
                // data, so only ms.Length bytes are sent. The lock keeps concurrent frames from
                // interleaving.
                Byte[] buf = ms.GetBuffer();
                _socket.Send(buf, 0, (int)ms.Length, SocketFlags.None);
            }
        }
    }

    /// <summary>
    /// Read-only console text box. Print may be called from any thread and is marshalled to the UI
    /// thread.
    /// </summary>
    public class ConsoleBox : RichTextBox
    {
        print_delegate _print = null;

        public ConsoleBox()
        {
            InitializeComponent();
            _print = new print_delegate(print);
        }

        public void Print(xloglevel level, string text)
        {
            // Invoke is synchronous, so the caller blocks until the text is on screen; the
            // control's handle must already exist.
            this.Invoke(_print, level, text);
        }

        public void Print(xloglevel level, string format, params object[] args)
        {
            this.Invoke(_print, level, string.Format(format, args));
        }

        protected virtual void OnPrint(xloglevel level, string text)
        {
            this.AppendText(text);
        }

        /// <summary>
        /// WM_SETREDRAW 0 stops redrawing while OnPrint moves the selection to color text, so the
        /// temporary selection never shows. Skipped while hidden.
        /// </summary>
        protected void DisablePaint()
        {
            if (this.Visible)
            {
                xwin32.SendMessage(this.Handle, xwin32.WM_SETREDRAW, 0, IntPtr.Zero);
            }
        }

        protected void EnablePaint()
        {
            if (this.Visible)
            {
                // Turning redraw back on does not repaint by itself, hence the Refresh.
                xwin32.SendMessage(this.Handle, xwin32.WM_SETREDRAW, 1, IntPtr.Zero);
                this.Refresh();
            }
        }

        private void InitializeComponent()
        {
            this.BackColor = System.Drawing.Color.Black;
            this.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.DetectUrls = false;
            this.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Font = new System.Drawing.Font("Courier New", 10F);
            this.ForeColor = System.Drawing.Color.White;
            this.ReadOnly = true;
            this.WordWrap = false;
        }

        delegate void print_delegate(xloglevel level, string text);

        /// <summary>
        /// Runs on the UI thread and brackets the override with paint suppression.
        /// </summary>
        void print(xloglevel level, string text)
        {
            lock (this)
            {
                DisablePaint();
                OnPrint(level, text);
                EnablePaint();
            }
        }
    }

    public class ConsoleLogBox : ConsoleBox
    {
        /// <summary>
        /// Text at least this long with a space at index 12 keeps its first 17 characters
        /// uncolored.
        /// </summary>
        const int _header_length = 17;

        /// <summary>
        /// Indexed by xlog.get_level_index, so that index must lie in 0-7.
        /// </summary>
        private System.Drawing.Color[] _colors = new System.Drawing.Color[]
        {
            System.Drawing.Color.Gray,
            System.Drawing.Color.Gray,
            System.Drawing.Color.White,
            System.Drawing.Color.Yellow,
            System.Drawing.Color.Red,
            System.Drawing.Color.Red,
            System.Drawing.Color.Red,
            System.Drawing.Color.Red,
        };

        public ConsoleLogBox()
        {
         
        }

        protected override void OnPrint(xloglevel level, string text)
        {
            // Saves the user's selection so it can be restored. With no selection, the caret moves
            // to the end and the view follows new output.
            int si = this.SelectionStart;
            int sl = this.SelectionLength;

            int x = this.TextLength;

            if (text.Length >= _header_length && text[12] == ' ')
            {
                // Example: appending at TextLength 100 with a qualifying header starts the color
                // at 117.
                x += _header_length;
            }

            this.AppendText(text);

            int levelindex  = xlog.get_level_index(level);

            this.SelectionStart = x;
            this.SelectionLength = text.Length;
            this.SelectionColor = _colors[levelindex];

            this.AppendText(Environment.NewLine);

            if (sl > 0)
                this.Select(si, sl);
            else
                this.Select(this.TextLength, 0);

            this.ScrollToCaret();
        }
    }

}
