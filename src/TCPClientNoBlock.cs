/*
 * Keeps one TCP connection to a server and exchanges CR-terminated text lines over it, with a
 * background thread (SendRecv_Loop) doing most of the socket I/O. Callers queue commands with the
 * SendData overloads that take a callback. The loop writes each command with an "/Idx:n " prefix,
 * matches replies by that index, invokes the callback and drops the command, or reports a timeout
 * error. The loop can be paused through the shared flags Is_Stop_Loop, Is_Search_Modules and
 * Is_Blocked. While paused, either the blocking SendData writes from the caller's thread and gets
 * unindexed lines back through BlockingReply, or SearchModules has the loop send one raw command
 * and pass every reply line to its callback until a FINISH or ERROR line. A connecting constructor
 * or Connect must run before anything is sent, and Close stops the loop before it releases the
 * socket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace WelvaTro
{
    /// <summary>
    /// Callbacks given to SendData and SearchModules run on the loop's background thread, not on
    /// the caller's thread, so any UI work inside them runs off the UI thread.
    /// </summary>
    public  class TCPClientNoBlock
    {
        /// <summary>
        /// Read by Connect, which takes no endpoint of its own; both constructors store them before
        /// any connection attempt.
        /// </summary>
        private string ServerIP;
        private int ServerPort;
        /// <summary>
        /// Gates every SendData overload and SearchModules, which do nothing while it is false. It
        /// is set from TcpClient.Connected after connecting and cleared when the connection is
        /// closed or the loop catches an IOException.
        /// </summary>
        public bool Is_Connect { get; set; }
        /// <summary>
        /// Used from both the caller's thread (blocking SendData, Close) and the loop thread, and
        /// set to null once closed, which is why the loop checks _stream for null before each use.
        /// </summary>
        TcpClient _client;
        NetworkStream _stream;
        private System.Threading.Thread _MonitorThread;

        /// <summary>
        /// Loop condition of SendRecv_Loop; clearing it ends the loop after its current pass. It is
        /// cleared by Close, by the IOException handler, and when UsingCount runs out.
        /// </summary>
        public bool isRunning;
        /// <summary>
        /// Handshake from the loop: set true at the end of each paused, non-search pass and false
        /// at the start of each unpaused pass. Callers that pause the loop wait for it so that no
        /// queued command is written while they use the stream.
        /// </summary>
        public bool Is_Blocked;
        /// <summary>
        /// While true the loop writes no queued commands and runs either the search branch or the
        /// plain paused branch.
        /// </summary>
        public bool Is_Stop_Loop;
        /// <summary>
        /// Chooses between those two paused branches; it has effect only while Is_Stop_Loop is
        /// true.
        /// </summary>
        public bool Is_Search_Modules;

        /// <summary>
        /// Commands in send order. An item stays here after sending until its final reply or a
        /// timeout removes it. Changes are made under BufferLock. The list is replaced on each
        /// connect and stays null after the non-running constructor until Connect.
        /// </summary>
        public List<CommandItem> CmdBuffer;
        /// <summary>
        /// The single raw command used by the search branch; SearchModules replaces it under
        /// BufferLock, and the loop reads it without the lock.
        /// </summary>
        public CommandItem SearchCommand;

        /// <summary>
        /// Starts true, is set false when the loop thread begins and true when it ends; Close waits
        /// on it.
        /// </summary>
        public bool Is_Loop_Exit = true;
        public string Desc = "";

        /// <summary>
        /// Next index for a queued command, matched against the number in a reply's first token. It
        /// advances by one per queued command and does not restart on reconnect.
        /// </summary>
        public short CmdBuffer_idx = 0;
        /// <summary>
        /// Nothing here increments it. An excessive-load greeting, or the end of a search by FINISH
        /// or ERROR, takes one off, and reaching the close threshold shuts the connection down.
        /// </summary>
        public int UsingCount = 0;

        /// <summary>
        /// Set by the loop when a reply matches a queued command; RecvResponse reads and clears
        /// it.
        /// </summary>
        private volatile bool Response_Received = false;

        /// <summary>
        /// The line without an index that the paused loop last read: the blocking request's reply.
        /// </summary>
        private volatile string BlockingReply;

        /// <summary>
        /// The loop takes this only around lookups and removals, never while invoking a callback,
        /// so a callback can call SendData, which takes the same lock.
        /// </summary>
        private readonly object BufferLock = new object(); // 排他制御用ロックオブジェクト

        /// <summary>
        /// One queued request and its progress; the loop moves it from unsent to sent and removes
        /// it after a final reply or a timeout.
        /// </summary>
        public class CommandItem
        {
            /// <summary>
            /// Set by the loop once the prefixed message is written; only items with it set are
            /// matched against replies or checked for timeout.
            /// </summary>
            public bool issend { get; set; } = false;
            /// <summary>
            /// Set just before removal on a final reply; a "/KeepCallBack" reply leaves it false so
            /// later replies with the same index still match.
            /// </summary>
            public bool isrecv { get; set; } = false;
            /// <summary>
            /// Used only for the duplicate checks in the four-argument SendData; items queued by
            /// the two-argument overload keep the empty name.
            /// </summary>
            public string CmdName { get; set; } = "";
            public string Message { get; set; } = "";
            /// <summary>
            /// Environment.TickCount of the send or of the last refresh; both timeout checks
            /// measure from it.
            /// </summary>
            public int TimeStamp { get; set; } = 0;
            public short Index { get; set; } = 0;
            /// <summary>
            /// A nonzero value places a new command whose name is not yet queued ahead of every
            /// priority-0 item; 0 appends it.
            /// </summary>
            public int Priority { get; set; } = 0;

            /// <summary>
            /// Invoked on the loop thread with each matched reply (CR and LF removed) or with the
            /// timeout error text; may be null.
            /// </summary>
            public Action<string> Callback { get; set; } = null;
        }

        /// <summary>
        /// Connects at once, then waits up to 10 s for a greeting and reads at most one 1024-byte
        /// chunk of it before starting the loop. If no data comes within 10 s, it starts the loop
        /// anyway. A failed connect leaves Is_Connect false and starts no loop.
        /// </summary>
        public TCPClientNoBlock(string serverIP, int serverPort)
        {
            byte[] data = new byte[1024];
            string recvmsg = "";
            short cmdidx = 0;

            // 接続待ち時間計測用
            var sw = System.Diagnostics.Stopwatch.StartNew();

            ServerIP = serverIP;
            ServerPort = serverPort;
            _client = new TcpClient();
            try
            {
                _client.Connect(serverIP, serverPort);
            }
            catch (Exception e)
            {
                // The exception text only goes to the console; the caller learns of the failure
                // from Is_Connect.
                Console.WriteLine(e.Message);
                _client.Close();
                Is_Connect = false;
                return;
            }
            _stream = _client.GetStream();
            if (_stream != null)
            {
                // Polls every 10 ms. The stopwatch started before Connect, so the 10 s budget
                // includes the connect time.
                while (!_stream.DataAvailable)
                {
                    System.Threading.Thread.Sleep(10);
                    if (sw.ElapsedMilliseconds > 10000)
                    {
                        break;
                    }
                }
                if (_stream.DataAvailable)
                {
                    // A single Read. A greeting longer than the buffer or split across packets is
                    // only partly seen here, and a final piece with no CR is dropped because
                    // recvmsg is local.
                    int byteCount = _stream.Read(data, 0, data.Length);
                    if (byteCount > 0)
                    {
                        // データを取得できたとき
                        string chunk = Encoding.UTF8.GetString(data, 0, byteCount);
                        // The lookbehind splits just after each CR and keeps it on its piece.
                        // "A\r\nB\r" gives "A\r", "\nB\r" and "", so each non-empty piece ends a
                        // line, and the LF that lands at the start of the next piece is stripped
                        // by the Replace calls.
                        var lines = System.Text.RegularExpressions.Regex.Split(chunk, @"(?<=\r)");

                        foreach (var line in lines)
                        {
                            recvmsg += line;
                            if (recvmsg.Contains("\r"))
                            {
                                recvmsg = recvmsg.Replace("\r", "").Replace("\n", "");
                                DebugForm.WriteLineTime("Recv:[" + recvmsg + "]");
                                // UsingCount is still at its initial 0 in a new instance, so the
                                // decrement gives -1 and this branch closes the connection. Either
                                // way the constructor returns without starting the loop, with
                                // Is_Connect false.
                                if (recvmsg.Contains("Excessive load"))
                                {
                                    Is_Stop_Loop = false;
                                    Is_Search_Modules = false;
                                    UsingCount--;
                                    if (UsingCount <= 0)
                                    {
                                        isRunning = false;
                                        Is_Stop_Loop = false;
                                        Is_Search_Modules = false;

                                        if (_stream != null)
                                        {
                                            _stream.Close();
                                            _stream = null;
                                        }

                                        if (_client != null)
                                        {
                                            _client.Close();
                                            _client = null;
                                        }
                                        Is_Connect = false;
                                    }
                                    return;
                                }
                                recvmsg = "";
                            }
                        }
                    }

                }
                // Reached after a greeting with no "Excessive load" line, or after the 10 s wait
                // ran out.
                Is_Connect = _client.Connected;
                isRunning = true;
                Is_Blocked = false;
                Is_Stop_Loop = false;
                Is_Search_Modules = false;
                CmdBuffer = new List<CommandItem>();
                _MonitorThread = new System.Threading.Thread(new System.Threading.ThreadStart(SendRecv_Loop));
                // A background thread does not keep the process alive if Close is never called.
                _MonitorThread.IsBackground = true;
                _MonitorThread.Start();
            }
        }

        /// <summary>
        /// With run true, connects and starts the loop without waiting, so any greeting is left for
        /// the loop to read like other data. With run false only the endpoint is stored, and
        /// Connect must be called later. A failed connect returns with Is_Connect still false.
        /// </summary>
        public TCPClientNoBlock(string serverIP, int serverPort, bool run)
        {
            ServerIP = serverIP;
            ServerPort = serverPort;
            if (run)
            {
                _client = new TcpClient();
                try
                {
                    _client.Connect(serverIP, serverPort);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    _client.Close();
                    return;
                }
                Is_Connect = _client.Connected;
                _stream = _client.GetStream();
                isRunning = true;
                Is_Blocked = false;
                Is_Stop_Loop = false;
                Is_Search_Modules = false;
                CmdBuffer = new List<CommandItem>();
                _MonitorThread = new System.Threading.Thread(new System.Threading.ThreadStart(SendRecv_Loop));
                _MonitorThread.IsBackground = true;
                _MonitorThread.Start();
            }
            else
            {
                // CmdBuffer stays null here; Connect creates it.
                Is_Connect = false;
                isRunning = false;
                Is_Blocked = false;
                Is_Stop_Loop = false;
                Is_Search_Modules = false;
            }
        }

        /// <summary>
        /// Does nothing if Is_Connect is already true. Otherwise it follows the connecting
        /// constructor's steps, with one difference in the excessive-load case: it closes and
        /// returns only when UsingCount falls to 0 or below, and otherwise goes on to start the
        /// loop.
        /// </summary>
        public void Connect()
        {
            byte[] data = new byte[1024];
            string recvmsg = "";
            short cmdidx = 0;

            // 接続待ち時間計測用
            var sw = System.Diagnostics.Stopwatch.StartNew();

            if (!Is_Connect)
            {
                _client = new TcpClient();
                try
                {
                    _client.Connect(ServerIP, ServerPort);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    _client.Close();
                    // A failed connect leaves Is_Connect false and starts no loop.
                    return;
                }

                _stream = _client.GetStream();
                if (_stream != null)
                {
                    while (!_stream.DataAvailable)
                    {
                        System.Threading.Thread.Sleep(10);
                        if (sw.ElapsedMilliseconds > 10000)
                        {
                            break;
                        }
                    }
                    if (_stream.DataAvailable)
                    {
                        int byteCount = _stream.Read(data, 0, data.Length);
                        if (byteCount > 0)
                        {
                            // データを取得できたとき
                            string chunk = Encoding.UTF8.GetString(data, 0, byteCount);
                            var lines = System.Text.RegularExpressions.Regex.Split(chunk, @"(?<=\r)");

                            foreach (var line in lines)
                            {
                                recvmsg += line;
                                if (recvmsg.Contains("\r"))
                                {
                                    recvmsg = recvmsg.Replace("\r", "").Replace("\n", "");
                                    DebugForm.WriteLineTime("Recv:[" + recvmsg + "]");
                                    Console.WriteLine(recvmsg);
                                    // Example: with UsingCount at 2 the decrement leaves 1, so the
                                    // connection is kept and the loop is started below; from 1 or
                                    // 0 it is closed.
                                    if (recvmsg.Contains("Excessive load"))
                                    {
                                        Is_Stop_Loop = false;
                                        Is_Search_Modules = false;
                                        UsingCount--;
                                        if (UsingCount <= 0)
                                        {
                                            isRunning = false;
                                            Is_Stop_Loop = false;
                                            Is_Search_Modules = false;

                                            if (_stream != null)
                                            {
                                                _stream.Close();
                                                _stream = null;
                                            }

                                            if (_client != null)
                                            {
                                                _client.Close();
                                                _client = null;
                                            }
                                            Is_Connect = false;
                                            return;
                                        }

                                    }
                                    recvmsg = "";
                                }
                            }
                        }
                    }
                    Is_Connect = _client.Connected;
                    isRunning = true;
                    Is_Blocked = false;
                    Is_Stop_Loop = false;
                    Is_Search_Modules = false;
                    // Replaces any previous queue, so items still in the old list are no longer
                    // seen by the new loop.
                    CmdBuffer = new List<CommandItem>();
                    // Each successful Connect starts a new loop thread and overwrites
                    // _MonitorThread.
                    _MonitorThread = new System.Threading.Thread(new System.Threading.ThreadStart(SendRecv_Loop));
                    _MonitorThread.IsBackground = true;
                    _MonitorThread.Start();
                }
            }
        }

        /// <summary>
        /// Appends to the end of the queue without name or priority checks; the loop sends it once
        /// every earlier unsent item has gone out. When not connected, the call does nothing and
        /// the callback is never invoked.
        /// </summary>
        public void SendData(string message, Action<string> callback)
        {
            if (string.IsNullOrEmpty(message))
            {
                throw new ArgumentException("Message cannot be null or empty");
            }
            if (Is_Connect)
            {
                lock (BufferLock) // リストの操作をロックで囲む
                {
                    var cmd = new CommandItem()
                    {
                        issend = false,
                        isrecv = false,
                        Message = message,
                        Callback = callback,
                        Index = CmdBuffer_idx
                    };
                    CmdBuffer.Add(cmd);
                    // The counter is advanced inside the lock, so two concurrent callers never get
                    // the same index.
                    CmdBuffer_idx++;
                }
            }
        }

        /// <summary>
        /// Queues a named command with duplicate filtering and priority placement, decided under
        /// BufferLock. Example: with queue [A(p1), B(p0), C(p0)] and a new D of priority 2 whose
        /// name is not queued, the scan passes A and stops at B with cmdidx 1, so D is inserted at
        /// 1, giving [A, D, B, C]. A dropped duplicate gets no index, and its callback is never
        /// invoked.
        /// </summary>
        public void SendData(string cmdname, int priority, string message, Action<string> callback)
        {
            int cmdidx = 0;
            bool duplicate = false;
            if (string.IsNullOrEmpty(cmdname))
            {
                throw new ArgumentException("CmdName cannot be null or empty");
            }
            if (string.IsNullOrEmpty(message))
            {
                throw new ArgumentException("Message cannot be null or empty");
            }
            if (Is_Connect)
            {
                lock (BufferLock) // リストの操作をロックで囲む
                {
                    var cmd = new CommandItem()
                    {
                        issend = false,
                        isrecv = false,
                        CmdName = cmdname,
                        Message = message,
                        Callback = callback,
                        Index = CmdBuffer_idx,
                        Priority = priority
                    };
                    // Counts every queued item with this name, sent or not, using an ordinal,
                    // case-sensitive comparison.
                    var sameName = CmdBuffer.Where(c => c.CmdName.Equals(cmd.CmdName)).ToList();
                    if (sameName.Count != 0)
                    {
                        // With exactly one item of this name queued, the new one is appended at
                        // the end, whatever its priority or message.
                        if (sameName.Count == 1)
                        {
                            CmdBuffer.Add(cmd);
                            CmdBuffer_idx++;
                        }
                        else
                        {
                            // With two or more of this name queued, the new one is dropped if any
                            // of them has the same Message text; otherwise it is appended at the
                            // end.
                            foreach (var item in sameName)
                            {
                                if (item.Message == cmd.Message)
                                {
                                    duplicate = true;
                                    break;
                                }
                            }
                            if (duplicate == false)
                            {
                                CmdBuffer.Add(cmd);
                                CmdBuffer_idx++;
                            }
                        }
                    }
                    else
                    {
                        // Priority only takes effect for a name not yet in the queue.
                        if (priority == 0)
                        {
                            CmdBuffer.Add(cmd);
                            CmdBuffer_idx++;
                        }
                        else
                        {
                            if (CmdBuffer.Count != 0)
                            {
                                cmdidx = 0;
                                // cmdidx counts the items passed before the first priority-0 item,
                                // and FirstOrDefault stops there, so cmdidx ends as that item's
                                // position. Any nonzero priority, negative included, is passed
                                // over, so priority commands keep their arrival order among
                                // themselves.
                                var firstNormal = CmdBuffer.FirstOrDefault(c => { if (c.Priority == 0) { return true; } else { cmdidx++; return false; } });
                                if (firstNormal != null)
                                {
                                    CmdBuffer.Insert(cmdidx, cmd);
                                    CmdBuffer_idx++;
                                }
                                else
                                {
                                    // No priority-0 item is queued, so the new command goes to the
                                    // end, behind the other priority items.
                                    CmdBuffer.Add(cmd);
                                    CmdBuffer_idx++;
                                }
                            }
                            else
                            {
                                CmdBuffer.Add(cmd);
                                CmdBuffer_idx++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Blocking request on the caller's thread. It pauses the loop, writes the message without
        /// an "/Idx:" prefix, and returns the first complete reply line without an index, which the
        /// paused loop reads, or "?" after 1000 ms. The caller can wait about 2 s in total. If not
        /// connected, reply is left as passed in.
        /// </summary>
        public void SendData(string message, ref string reply)
        {
            //接続待ち時間計測用
            var sw = System.Diagnostics.Stopwatch.StartNew();

            // Flags to restore on exit, so a blocking call made during a pause or a search leaves
            // that state as it found it.
            bool savedStopLoop = false;
            bool savedSearchModules = false;

            if (string.IsNullOrEmpty(message))
            {
                throw new ArgumentException("Message cannot be null or empty");
            }
            if (Is_Connect)
            {
                savedStopLoop = Is_Stop_Loop;
                Is_Stop_Loop = true;
                savedSearchModules = Is_Search_Modules;
                // Clearing the search flag routes the loop into the plain paused branch, the only
                // one that sets Is_Blocked and fills BlockingReply. The saved value resumes a
                // search afterwards.
                Is_Search_Modules = false;

                sw.Reset();
                sw.Start();
                // Is_Blocked may already be true if the loop was paused before this call, in which
                // case there is no wait. If it does not become true within 1000 ms, the flags are
                // restored and "?" is returned without writing.
                while (!Is_Blocked)
                {
                    System.Threading.Thread.Sleep(10);
                    if (sw.ElapsedMilliseconds > 1000)
                    {
                        Is_Stop_Loop = savedStopLoop;
                        Is_Search_Modules = savedSearchModules;
                        reply = "?";
                        return;
                    }
                }
                // 送信するデータをバイト列にエンコード
                var buffer = Encoding.UTF8.GetBytes(message);
                // Cleared before the write because the paused loop stores every unindexed line it
                // reads, wanted or not, so a line stored before this point is not taken as the
                // reply.
                BlockingReply = null;
                // Runs on the caller's thread while the paused loop writes nothing. The message
                // goes out as given, with no prefix or terminator added.
                _stream.Write(buffer, 0, buffer.Length);

                //受信待ち: the paused loop reads the reply line and hands it on.
                sw.Reset();
                sw.Start();
                // The loop assembles a reply split over several reads before it sets
                // BlockingReply, so only whole lines are seen here.
                while (BlockingReply == null)
                {
                    System.Threading.Thread.Sleep(1);
                    if (sw.ElapsedMilliseconds > 1000)
                    {
                        break;
                    }
                }
                // BlockingReply holds the latest unindexed line at the moment this wait notices
                // it; if several such lines come in one read, a later one can replace an earlier
                // one first.
                reply = BlockingReply ?? "?";
                // Restoring Is_Stop_Loop to false lets the loop resume sending queued commands on
                // its next pass. Replies to those commands that arrived during the pause were
                // already matched by the paused branch.
                Is_Stop_Loop = savedStopLoop;
                Is_Search_Modules = savedSearchModules;

            }
        }

        /// <summary>
        /// Starts or replaces the raw search command that the loop sends while paused. A first call
        /// pauses the loop and waits up to 1000 ms for Is_Blocked, reporting "BUSY" through the
        /// callback if the pause does not happen. While a search is active, a call only swaps in
        /// the new command. Nothing happens when not connected.
        /// </summary>
        public void SearchModules(string message, Action<string> callback)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();

            if (Is_Connect)
            {
                //メイン処理停止
                if (Is_Search_Modules == false)
                {
                    Is_Stop_Loop = true;

                    while (!Is_Blocked)
                    {
                        System.Threading.Thread.Sleep(10);
                        if (sw.ElapsedMilliseconds > 1000)
                        {
                            // Unpauses unconditionally, even if the loop had been paused by
                            // another caller before this call.
                            Is_Stop_Loop = false;
                            callback.Invoke("BUSY");
                            return;
                        }
                    }
                    //メイン処理を止めてからシリアスキャン開始。
                    Is_Search_Modules = true;

                    lock (BufferLock) // リストの操作をロックで囲む
                    {
                        // Index is copied from the counter but not advanced, and the search branch
                        // sends Message without a prefix, so no index goes out for a search.
                        SearchCommand = new CommandItem()
                        {
                            issend = false,
                            isrecv = false,
                            Message = message,
                            Callback = callback,
                            Index = CmdBuffer_idx
                        };
                    }
                }
                else
                {
                    lock (BufferLock) // リストの操作をロックで囲む
                    {
                        // The new item has issend false, so the loop writes the new message on its
                        // next pass even while an earlier search is still receiving, and later
                        // lines all go to the new callback.
                        SearchCommand = new CommandItem()
                        {
                            issend = false,
                            isrecv = false,
                            Message = message,
                            Callback = callback,
                            Index = CmdBuffer_idx
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the monitor thread until isRunning is cleared or the stream throws an
        /// IOException. Each pass takes one of three branches by the pause flags, then sleeps 1 ms.
        /// recvmsg keeps an unfinished line across passes, so the next read completes it.
        /// </summary>
        private void SendRecv_Loop()
        {
            byte[] data = new byte[1024];
            string recvmsg = "";
            short idx = 0;
            // Cleared on entry so that Close waits for this thread.
            Is_Loop_Exit = false;
            CommandItem cmdname = null;

            try
            {
                while (isRunning)
                {
                    if (!Is_Stop_Loop)
                    {
                        // Cleared on each unpaused pass, so a later pause request waits for a
                        // fresh paused pass.
                        Is_Blocked = false;
                        //送信するコマンドがあるか？
                        if (CmdBuffer.Count > 0)
                        {
                            // 排他制御のためのロック
                            lock (BufferLock)
                            {
                                // Takes the first unsent item in list order, so priority items
                                // inserted near the front go out first; at most one command is
                                // written per pass.
                                cmdname = CmdBuffer.FirstOrDefault(cmd => { if (cmd.issend == false) { return true; } else return false; });
                            }
                            //送ってないものを送る
                            if (cmdname != null)
                            {
                                if (_stream != null)
                                {
                                    if (_stream.CanWrite == true)
                                    {
                                        DebugForm.WriteLineTime($"Send:/Idx:{cmdname.Index} {cmdname.Message.Replace("\r", "").Replace("\n", "")}");
                                        // Wire form is "/Idx:n " followed by the message as given,
                                        // e.g. index 7 and "GET\r" give "/Idx:7 GET\r"; replies
                                        // are matched by the number in their first token.
                                        var buf = Encoding.UTF8.GetBytes($"/Idx:{cmdname.Index} {cmdname.Message}");
                                        _stream.Write(buf, 0, buf.Length);
                                        cmdname.issend = true;
                                        // Start of the 5 s reply timeout for this item.
                                        cmdname.TimeStamp = System.Environment.TickCount;
                                    }
                                }
                            }
                            //返事が返ってきてないか確認
                            if (_stream != null)
                            {
                                // Reached only when the queue was non-empty at the top of the
                                // pass. With an empty queue nothing is read here, and incoming
                                // bytes wait in the socket until a command is queued or the loop
                                // is paused.
                                if (_stream.DataAvailable)
                                {
                                    // Reads at most 1024 bytes per pass; any further waiting data
                                    // is read on later passes.
                                    int byteCount = _stream.Read(data, 0, data.Length);
                                    if (byteCount > 0)
                                    {
                                        // データを取得できたとき
                                        string chunk = Encoding.UTF8.GetString(data, 0, byteCount);
                                        var lines = System.Text.RegularExpressions.Regex.Split(chunk, @"(?<=\r)");

                                        foreach (var line in lines)
                                        {
                                            recvmsg += line;
                                            if (recvmsg.Contains("\r"))
                                            {
                                                recvmsg = recvmsg.Replace("\r", "").Replace("\n", "");
                                                DebugForm.WriteLineTime("Recv:[" + recvmsg + "]");

                                                // Lines whose first token has no parseable number
                                                // are dropped here. Only the plain paused branch
                                                // hands such lines to BlockingReply.
                                                if (!TryParseIndex(recvmsg, out idx))
                                                {
                                                    recvmsg = "";
                                                    continue;
                                                }

                                                // 排他制御のためのロック
                                                lock (BufferLock)
                                                {
                                                    // A reply matches only a sent, unfinished item with
                                                    // the same index; a reply whose item was already
                                                    // removed, e.g. after a timeout, matches nothing and
                                                    // is dropped.
                                                    cmdname = CmdBuffer.FirstOrDefault(cmd => { if (cmd.issend == true & cmd.isrecv == false &  cmd.Index == idx) { return true; } else return false; });
                                                }
                                                if (cmdname != null)
                                                {
                                                    Console.WriteLine($"command:[{cmdname.Index}],[{cmdname.Message.Replace("\r", "").Replace("\n", "")}],[{recvmsg}]");
                                                    // Set on every matched reply, "/KeepCallBack" ones
                                                    // included.
                                                    Response_Received = true;
                                                    //応答を返してくれて、処理が完了したのでコマンドバッファから削除
                                                    if (cmdname.Callback != null)
                                                    {
                                                        // The callback runs synchronously on this thread, so
                                                        // a slow callback delays all sending and receiving.
                                                        cmdname.Callback.Invoke(recvmsg);
                                                    }
                                                    // A reply containing "/KeepCallBack" keeps the item
                                                    // queued and marked sent, so further replies with
                                                    // the same index reach the same callback, and its
                                                    // timestamp restarts the timeout.
                                                    if (!recvmsg.Contains("/KeepCallBack"))
                                                    {
                                                        cmdname.isrecv = true;
                                                        lock (BufferLock)
                                                        {
                                                            CmdBuffer.Remove(cmdname);
                                                            // After each final reply every remaining item's
                                                            // timestamp is refreshed, so the 5 s timeout of the
                                                            // next waiting item counts from this reply rather
                                                            // than from its own send.
                                                            foreach(CommandItem c in CmdBuffer)
                                                            {
                                                                c.TimeStamp = System.Environment.TickCount;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        //二回目を待つ。
                                                        cmdname.isrecv = false;
                                                        cmdname.TimeStamp = System.Environment.TickCount;
                                                    }
                                                }
                                                recvmsg = "";
                                            }
                                        }
                                    }
                                }
                            }
                            //応答待ちタイムアウトの確認
                            lock (BufferLock)
                            {
                                // Only the first sent item in list order is checked per pass; a
                                // later one can time out only after the ones before it are gone.
                                cmdname = CmdBuffer.FirstOrDefault(cmd => { if (cmd.issend == true) { return true; } else return false; });
                            }
                            if (cmdname != null)
                            {
                                // Example: an item sent at tick 10000 with no reply first fails
                                // the check at tick 15001, where the difference 5001 exceeds 5000.
                                if (System.Environment.TickCount - cmdname.TimeStamp > 5000)
                                {
                                    //タイムアウトのときは、”ERROR”で返信する。
                                    if (cmdname.Callback != null)
                                    {
                                        // The callback gets this fixed error text in place of a
                                        // reply. The item is then removed, so a late reply with
                                        // its index is dropped.
                                        cmdname.Callback.Invoke("/Ret:ERROR /Msg:Kernel`Timeout");
                                    }
                                    lock (BufferLock)
                                    {
                                        CmdBuffer.Remove(cmdname);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Is_Blocked is not changed in this branch, so it keeps the true value
                        // from the pause that came before the search began.
                        if (Is_Search_Modules && SearchCommand != null)
                        {
                            if (SearchCommand.issend == false && _stream != null)
                            {
                                if (_stream.CanWrite)
                                {
                                    var buffer = Encoding.UTF8.GetBytes(SearchCommand.Message);
                                    DebugForm.WriteLineTime("Send:" + SearchCommand.Message);
                                    _stream.Write(buffer, 0, buffer.Length);
                                    SearchCommand.issend = true;
                                    // Any unfinished line left from before is discarded, so search
                                    // replies start from an empty buffer.
                                    recvmsg = "";
                                }
                            }
                            // Reading starts only after the search command has been written.
                            if (SearchCommand.issend == true && _stream != null && _stream.DataAvailable)
                            {
                                int byteCount = _stream.Read(data, 0, data.Length);
                                if (byteCount > 0)
                                {
                                    // データを取得できたとき
                                    string chunk = Encoding.UTF8.GetString(data, 0, byteCount);
                                    var lines = System.Text.RegularExpressions.Regex.Split(chunk, @"(?<=\r)");

                                    foreach (var line in lines)
                                    {
                                        recvmsg += line;
                                        if (recvmsg.Contains("\r"))
                                        {
                                            recvmsg = recvmsg.Replace("\r", "").Replace("\n", "");
                                            DebugForm.WriteLineTime("Recv:[" + recvmsg + "]");

                                            // FINISH is tested first, so a line containing both
                                            // FINISH and ERROR counts as FINISH. Lines after this
                                            // one in the same read still go through this search
                                            // handling and reach the callback.
                                            if (recvmsg.Contains("FINISH"))
                                            {
                                                SearchCommand.issend = false;
                                                Is_Stop_Loop = false;
                                                Is_Search_Modules = false;
                                                if (SearchCommand.Callback != null)
                                                {
                                                    SearchCommand.Callback.Invoke(recvmsg);
                                                }
                                                // Closes only when the decrement lands exactly on 0:
                                                // from 1 it closes, while from the initial 0 it goes
                                                // to -1 and the connection stays open.
                                                UsingCount--;
                                                if (UsingCount == 0)
                                                {
                                                    // Clearing isRunning ends the loop after this pass,
                                                    // after which Is_Loop_Exit becomes true.
                                                    isRunning = false;
                                                    Is_Stop_Loop = false;
                                                    Is_Search_Modules = false;

                                                    if (_stream != null)
                                                    {
                                                        _stream.Close();
                                                        _stream = null;
                                                    }

                                                    if (_client != null)
                                                    {
                                                        _client.Close();
                                                        _client = null;
                                                    }
                                                    Is_Connect = false;
                                                }

                                            }
                                            else if (recvmsg.Contains("ERROR"))
                                            {
                                                // An ERROR line ends the search the same way, with
                                                // the same UsingCount rule, but leaves issend true.
                                                Is_Stop_Loop = false;
                                                Is_Search_Modules = false;
                                                if (SearchCommand.Callback != null)
                                                {
                                                    SearchCommand.Callback.Invoke(recvmsg);
                                                }
                                                UsingCount--;
                                                if (UsingCount == 0)
                                                {
                                                    isRunning = false;
                                                    Is_Stop_Loop = false;
                                                    Is_Search_Modules = false;

                                                    if (_stream != null)
                                                    {
                                                        _stream.Close();
                                                        _stream = null;
                                                    }

                                                    if (_client != null)
                                                    {
                                                        _client.Close();
                                                        _client = null;
                                                    }
                                                    Is_Connect = false;
                                                }
                                            }
                                            else
                                            {
                                                // Any other line is passed to the callback, and the
                                                // search goes on.
                                                if (SearchCommand.Callback != null)
                                                {
                                                    SearchCommand.Callback.Invoke(recvmsg);
                                                }
                                            }
                                            recvmsg = "";
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // While paused outside a search, no new commands are sent and only this
                            // loop reads the stream. Replies to commands already in flight are still
                            // matched, so they are not lost during a blocking request, whose reply
                            // carries no index and is handed to it through BlockingReply.
                            if (_stream != null)
                            {
                                //返事が返ってきてないか確認
                                if (_stream.DataAvailable)
                                {
                                    int byteCount = _stream.Read(data, 0, data.Length);
                                    if (byteCount > 0)
                                    {
                                        // データを取得できたとき
                                        string chunk = Encoding.UTF8.GetString(data, 0, byteCount);
                                        var lines = System.Text.RegularExpressions.Regex.Split(chunk, @"(?<=\r)");

                                        foreach (var line in lines)
                                        {
                                            recvmsg += line;
                                            if (recvmsg.Contains("\r"))
                                            {
                                                recvmsg = recvmsg.Replace("\r", "").Replace("\n", "");
                                                DebugForm.WriteLineTime("Recv:[" + recvmsg + "]");

                                                // Here a line must contain "/Idx" and have a number
                                                // in its first token to be matched. A line that
                                                // passes but matches no command is dropped, and
                                                // every line that fails the test overwrites
                                                // BlockingReply, even when no caller is waiting.
                                                if (recvmsg.Contains("/Idx") && TryParseIndex(recvmsg, out idx))
                                                {
                                                    lock (BufferLock)
                                                    {
                                                        cmdname = CmdBuffer.FirstOrDefault(cmd => { if (cmd.issend == true & cmd.isrecv == false &  cmd.Index == idx) { return true; } else return false; });
                                                    }

                                                    if (cmdname != null)
                                                    {
                                                        Console.WriteLine($"command:[{cmdname.Index}],[{cmdname.Message.Replace("\r", "").Replace("\n", "")}],[{recvmsg}]");
                                                        Response_Received = true;
                                                        //応答を返してくれて、処理が完了したのでコマンドバッファから削除
                                                        if (cmdname.Callback != null)
                                                        {
                                                            cmdname.Callback.Invoke(recvmsg);
                                                        }
                                                        if (!recvmsg.Contains("/KeepCallBack"))
                                                        {
                                                            cmdname.isrecv = true;
                                                            lock (BufferLock)
                                                            {
                                                                // Unlike the unpaused branch, removal here does not
                                                                // refresh the other items' timestamps.
                                                                CmdBuffer.Remove(cmdname);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            //二回目を待つ。
                                                            cmdname.isrecv = false;
                                                            cmdname.TimeStamp = System.Environment.TickCount;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    BlockingReply = recvmsg;
                                                }
                                                recvmsg = "";
                                            }
                                        }
                                    }
                                }
                            }
                            //応答待ちタイムアウトの確認
                            lock (BufferLock)
                            {
                                cmdname = CmdBuffer.FirstOrDefault(cmd => { if (cmd.issend == true) { return true; } else return false; });
                            }

                            if (cmdname != null)
                            {
                                // While paused, a sent item times out after 2 s instead of 5 s,
                                // counted from its send or last refresh.
                                if (System.Environment.TickCount - cmdname.TimeStamp > 2000)
                                {
                                    //タイムアウトのときは、”ERROR”で返信する。
                                    if (cmdname.Callback != null)
                                    {
                                        cmdname.Callback.Invoke($"/Ret:ERROR /Msg:Kernel`Timeout");
                                    }
                                    lock (BufferLock)
                                    {
                                        CmdBuffer.Remove(cmdname);
                                    }
                                }
                            }
                            // Set only at the end of a full paused pass, in which nothing was
                            // written, telling a pausing caller it may use the stream.
                            Is_Blocked = true;
                        }

                    }
                    // Runs after every pass in every branch and bounds how fast the loop polls.
                    System.Threading.Thread.Sleep(1);
                }
            }
            catch (System.IO.IOException e)
            {
                // The server dropped the connection: the loop ends and the client counts as
                // disconnected.
                Console.WriteLine(e.Message);
                isRunning = false;
                Is_Connect = false;
            }
            // Reached after a normal end or an IOException; Close waits for this value.
            Is_Loop_Exit = true;
        }

        /// <summary>
        /// True when a reply to a queued command has come in since the last call.
        /// </summary>
        public System.Threading.Tasks.Task<bool> RecvResponse()
        {
            // The returned task is already completed, so nothing is awaited. Search replies and
            // blocking replies never set the flag.
            bool received = Response_Received;
            Response_Received = false;
            return System.Threading.Tasks.Task.FromResult(received);
        }

        /// <summary>
        /// Reads the number after the first colon of the first space-separated token. "/Idx:12
        /// /Ret:OK" splits into "/Idx" and "12" and yields 12; "OK" has no colon and fails;
        /// "/Idx:70000" fails as out of short range. The key before the colon is not checked, so
        /// "/Ret:5" also yields 5.
        /// </summary>
        private static bool TryParseIndex(string msg, out short index)
        {
            // index stays 0 whenever parsing fails.
            index = 0;
            string[] head = msg.Split(' ')[0].Split(':');
            return head.Length > 1 && short.TryParse(head[1], out index);
        }

        /// <summary>
        /// Stops the loop and waits for it to report its exit before closing the stream and socket,
        /// so the stream is not closed under a running loop. Commands still queued get no callback.
        /// </summary>
        public void Close()
        {
            isRunning = false;
            Is_Stop_Loop = false;
            Is_Search_Modules = false;
            // If no loop was ever started, Is_Loop_Exit is still true and there is no wait.
            while (Is_Loop_Exit == false)
            {
                // A reply being handled may wait for the UI thread, which may be this one.
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
            if (_stream != null)
            {
                _stream.Close();
                _stream = null;
            }

            if (_client != null)
            {
                _client.Close();
                _client = null;
            }
            Is_Connect = false;
            // The loop has normally ended by now; Join also waits for a thread that was still
            // alive, e.g. one that had not yet cleared Is_Loop_Exit when the wait above was
            // checked.
            if (_MonitorThread != null)
            {
                if (_MonitorThread.IsAlive)
                {
                    _MonitorThread.Join();
                }
            }
        }
    }
}
