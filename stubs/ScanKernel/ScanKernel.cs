// Stand-in for the kernel (ScanKernel.exe), the outside program that drives the real serial
// ports, network cards and I/O modules. It is not part of the product: it simulates a small bus
// read from ScanKernel.bus.json beside it and answers the program on 127.0.0.1:35770 in the forms
// that src/TCPClientNoBlock.cs and its callers parse. Every reply is computed from the request
// and the simulated state.
//
// Simulated module:
// - DCON: $AAM name, $AAF version (4 hex digits), @AA outputs and inputs (2 hex digits each),
//   @AAOO set outputs, ~AA2 watchdog enable and time, ~AA3ETT set them; anything else is "?AA".
// - Modbus RTU and TCP (hex text, address or unit id first, no CRC in the reply): 01 outputs,
//   02 inputs, 03 holding registers (0 version, 1 watchdog time), 05, 06, 0F and 10 writes.
// - Inputs are wired back from the outputs: input bit i reads output bit i.
// - UDP search (Ethernet): any command is answered with Name,IP,Mask,MAC,Alias.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace ScanKernel
{
    public class PortInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Start { get; set; }
        public string End { get; set; }
        public string Protocols { get; set; }
        public string Bauds { get; set; }
        public string Parities { get; set; }
        public string Checksums { get; set; }
        public string Timeout { get; set; }
    }

    public class CardInfo
    {
        public string Name { get; set; }
        public string IP { get; set; }
    }

    public class Module
    {
        public string Id { get; set; }
        public string Port { get; set; }
        public int Address { get; set; }
        public string Protocol { get; set; }
        public int Baud { get; set; }
        public string Parity { get; set; }
        public bool Checksum { get; set; }
        public string IP { get; set; }
        public string Mask { get; set; }
        public string Gateway { get; set; }
        public int TcpPort { get; set; }
        public string Alias { get; set; }
        public string MAC { get; set; }
        public string DHCP { get; set; }
        public string Name { get; set; }
        public int Version { get; set; }
        public int DO { get; set; }
        public int DI { get; set; }
        public int Outputs;
        public int WatchdogEnable;
        public int WatchdogTime;
        public int Inputs { get { return Outputs & ((1 << DI) - 1); } }
    }

    public class Bus
    {
        public List<PortInfo> Ports { get; set; } = new List<PortInfo>();
        public CardInfo Card { get; set; } = new CardInfo();
        public List<Module> Modules { get; set; } = new List<Module>();
        public string DiaryMode = "1,7,1,1000,1048576,60,10";
    }

    public class Kernel
    {
        static readonly string[] ProtocolNames = { "DCON", "MBRTU" };
        static readonly string[] BaudNames = { "921600", "576000", "460800", "230400", "115200", "76800", "57600", "38400", "28800", "19200", "9600", "4800", "2400", "1200" };
        static readonly string[] ParityNames = { "N81", "N82", "E81", "O81" };

        readonly Bus bus;
        readonly object busLock = new object();
        readonly Dictionary<string, bool> stopSearch = new Dictionary<string, bool>();

        public Kernel(Bus bus) { this.bus = bus; }

        public static void Main(string[] args)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            Bus bus = JsonConvert.DeserializeObject<Bus>(File.ReadAllText(Path.Combine(dir, "ScanKernel.bus.json")));
            TcpListener listener = new TcpListener(IPAddress.Loopback, 35770);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            Kernel kernel = new Kernel(bus);
            // The program allows about a second for each start-up request: answer them once
            // before listening, so that the first real answers come without compiling delays.
            foreach (string request in new[] { "gethostcominfo", "getinterface:" + bus.Ports[0].Name, "gethostipv4ipinfo", "GetDiaryMode", "/Idx:0 SendCOM /COM:-" })
                kernel.Handle(request, reply => { });
            Console.WriteLine("ScanKernel stand-in listening on 127.0.0.1:35770");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => kernel.Serve(client)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            object writeLock = new object();
            Action<string> send = line =>
            {
                byte[] buf = Encoding.UTF8.GetBytes(line + "\r\n");
                lock (writeLock) { stream.Write(buf, 0, buf.Length); }
            };
            StringBuilder pending = new StringBuilder();
            byte[] data = new byte[4096];
            try
            {
                send("ScanKernel ready");
                while (true)
                {
                    int n = stream.Read(data, 0, data.Length);
                    if (n <= 0) break;
                    pending.Append(Encoding.UTF8.GetString(data, 0, n));
                    string text = pending.ToString();
                    int nl;
                    while ((nl = text.IndexOf('\n')) >= 0)
                    {
                        string line = text.Substring(0, nl).TrimEnd('\r');
                        text = text.Substring(nl + 1);
                        if (line.Length > 0) Handle(line, send);
                    }
                    pending.Clear().Append(text);
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException) { }
            client.Close();
        }

        void Handle(string line, Action<string> send)
        {
            if (line.StartsWith("/Idx:"))
            {
                int space = line.IndexOf(' ');
                string idx = space < 0 ? line : line.Substring(0, space);
                string body = space < 0 ? "" : line.Substring(space + 1);
                foreach (string reply in Indexed(body))
                {
                    send(idx + " " + reply);
                }
                return;
            }
            string cmd = line.Split(':')[0];
            string arg = line.Length > cmd.Length ? line.Substring(cmd.Length + 1) : "";
            switch (cmd)
            {
                case "exit":
                    send("!");
                    Environment.Exit(0);
                    break;
                case "gethostcominfo":
                    send("!" + string.Concat(bus.Ports.Select(p => "," + p.Name + ":" + p.Description)));
                    break;
                case "getinterface":
                    {
                        PortInfo p = bus.Ports.FirstOrDefault(x => x.Name == arg);
                        send(p == null ? "?" : string.Join(",", "!", p.Start, p.End, p.Protocols, p.Bauds, p.Parities, p.Checksums, p.Timeout));
                        break;
                    }
                case "setinterface":
                    {
                        string[] f = arg.Split(',');
                        PortInfo p = bus.Ports.FirstOrDefault(x => x.Name == f[0]);
                        if (p == null || f.Length < 8) { send("?"); break; }
                        lock (busLock)
                        {
                            p.Start = f[1]; p.End = f[2]; p.Protocols = f[3]; p.Bauds = f[4];
                            p.Parities = f[5]; p.Checksums = f[6]; p.Timeout = f[7];
                        }
                        send("!");
                        break;
                    }
                case "gethostipv4ipinfo":
                    send("!," + bus.Card.Name + ":" + bus.Card.IP);
                    break;
                case "GetDiaryMode":
                    send("!," + bus.DiaryMode);
                    break;
                case "SetDiaryMode":
                    bus.DiaryMode = string.Join(",", arg.Split(',').Take(7));
                    send("!");
                    break;
                case "WriteDiary":
                    WriteDiary(arg);
                    send("!");
                    break;
                case "startsearchmodules":
                    {
                        lock (stopSearch) { stopSearch[arg] = false; }
                        new Thread(() => { try { Search(arg, send); } catch (Exception e) when (e is IOException || e is ObjectDisposedException) { } }) { IsBackground = true }.Start();
                        break;
                    }
                case "stopsearchmodules":
                    lock (stopSearch)
                    {
                        if (stopSearch.ContainsKey(arg) && !stopSearch[arg]) stopSearch[arg] = true;
                        else send("FINISH");
                    }
                    break;
                default:
                    send("?");
                    break;
            }
        }

        /// <summary>
        /// Appends "time::[User Interface]::level::text" to Diary/yyyyMMdd.txt in the working
        /// folder, when the diary is enabled.
        /// </summary>
        void WriteDiary(string entry)
        {
            if (!bus.DiaryMode.StartsWith("1")) return;
            Directory.CreateDirectory("Diary");
            lock (busLock)
            {
                File.AppendAllText(Path.Combine("Diary", DateTime.Now.ToString("yyyyMMdd") + ".txt"),
                    DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + "::" + entry.TrimEnd('\n') + "\n");
            }
        }

        static List<int> Bits(string hexMask, int count)
        {
            uint mask = Convert.ToUInt32(hexMask, 16);
            return Enumerable.Range(0, count).Where(i => (mask & (1u << i)) != 0).ToList();
        }

        bool Stopped(string key)
        {
            lock (stopSearch) { return stopSearch[key]; }
        }

        void Search(string target, Action<string> send)
        {
            int n = 0;
            if (target.StartsWith(bus.Card.Name + ":"))
            {
                string ip = target.Substring(bus.Card.Name.Length + 1);
                foreach (Module m in bus.Modules.Where(x => x.Port == bus.Card.Name))
                {
                    if (Stopped(target)) break;
                    n++;
                    if (SameSubnet16(ip, m.IP))
                        send(string.Format("NEW,{0},{1}[{2}/{3}]=[{4}][{5}][{6}][{7}][{8}][{9}][{10}][{11}]", n, m.Id, m.IP, m.Mask, m.Protocol, m.Address, m.TcpPort, m.Alias, m.Mask, m.Gateway, m.MAC, m.DHCP));
                    else
                        send("EMPTY," + n);
                }
            }
            else
            {
                PortInfo p;
                lock (busLock) { p = bus.Ports.FirstOrDefault(x => x.Name == target); }
                if (p == null)
                {
                    send("ERROR,Unknown`interface");
                    lock (stopSearch) { stopSearch[target] = true; }
                    return;
                }
                int start = Convert.ToInt32(p.Start, 16), end = Convert.ToInt32(p.End, 16);
                int delay = Math.Min(Convert.ToInt32(p.Timeout, 16), 50);
                foreach (int pro in Bits(p.Protocols, ProtocolNames.Length))
                    foreach (int bau in Bits(p.Bauds, BaudNames.Length))
                        foreach (int par in Bits(p.Parities, ParityNames.Length))
                            foreach (int chk in Bits(p.Checksums, 2))
                                for (int addr = start; addr <= end; addr++)
                                {
                                    if (Stopped(target)) goto finish;
                                    Thread.Sleep(delay);
                                    n++;
                                    Module m = bus.Modules.FirstOrDefault(x => x.Port == target && x.Address == addr && x.Protocol == ProtocolNames[pro]
                                        && x.Baud.ToString() == BaudNames[bau] && x.Parity == ParityNames[par] && x.Checksum == (chk == 1));
                                    if (m != null)
                                        send(string.Format("NEW,{0},{1}[{2}:{3}:{4}:{5}]", n, m.Id, m.Address, m.Protocol, m.Baud, m.Parity));
                                    else
                                        send("EMPTY," + n);
                                }
            }
        finish:
            lock (stopSearch) { stopSearch[target] = true; }
            send("FINISH");
        }

        static bool SameSubnet16(string a, string b)
        {
            byte[] x = IPAddress.Parse(a).GetAddressBytes(), y = IPAddress.Parse(b).GetAddressBytes();
            return x[0] == y[0] && x[1] == y[1];
        }

        /// <summary>
        /// Reads "/Key:value" fields; /Cmd: takes the rest of the line.
        /// </summary>
        static Dictionary<string, string> Fields(string body)
        {
            var fields = new Dictionary<string, string>();
            int cmd = body.IndexOf("/Cmd:");
            string head = cmd < 0 ? body : body.Substring(0, cmd);
            foreach (string token in head.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = token.TrimStart('/').Split(':');
                fields[kv[0]] = kv.Length > 1 ? kv[1] : "";
            }
            if (cmd >= 0) fields["Cmd"] = body.Substring(cmd + 5).Trim();
            return fields;
        }

        static string Ok(string rec) { return "/Ret:OK /Msg:Success /Rec:" + rec.Replace(' ', '`'); }
        const string Timeout = "/Ret:ERROR /Msg:Timeout";

        IEnumerable<string> Indexed(string body)
        {
            string verb = body.Split(' ')[0];
            var f = Fields(body);
            string cmd = f.ContainsKey("Cmd") ? f["Cmd"] : "";
            if (verb == "SendCOM")
            {
                string port = f.ContainsKey("COM") ? f["COM"] : "";
                string pro = f.ContainsKey("Pro") ? f["Pro"] : "";
                var candidates = bus.Modules.Where(m => m.Port == port && m.Protocol == pro
                    && m.Baud.ToString() == (f.ContainsKey("Bau") ? f["Bau"] : "") && m.Parity == (f.ContainsKey("Par") ? f["Par"] : "")).ToList();
                if (pro == "DCON")
                {
                    yield return Dcon(candidates, cmd, f.ContainsKey("NoResponse"));
                }
                else
                {
                    string frame = cmd.Replace(",", "").ToUpper();
                    bool crcFlag = !f.ContainsKey("CRC") || f["CRC"] == "true";
                    if (frame.Length >= 8 && Crc(frame.Substring(0, frame.Length - 4)) == frame.Substring(frame.Length - 4))
                        frame = frame.Substring(0, frame.Length - 4);
                    else if (!crcFlag) { yield return "/Ret:ERROR /Msg:CRC`ERROR"; yield break; }
                    yield return Modbus(candidates, frame);
                }
            }
            else if (verb == "SendEthernet")
            {
                var candidates = bus.Modules.Where(m => m.IP == (f.ContainsKey("sIP") ? f["sIP"] : "") && m.TcpPort.ToString() == (f.ContainsKey("sPort") ? f["sPort"] : "")).ToList();
                yield return Modbus(candidates, cmd.Replace(",", "").ToUpper(), true);
            }
            else if (verb == "SendUDPSearch")
            {
                Module m = bus.Modules.FirstOrDefault(x => x.Port == bus.Card.Name && SameSubnet16(f.ContainsKey("cIP") ? f["cIP"] : bus.Card.IP, x.IP));
                yield return m == null ? Timeout : Ok(string.Join(",", m.Name, m.IP, m.Mask, m.MAC, m.Alias));
            }
            else if (verb == "UpdateFW")
            {
                foreach (string r in UpdateFirmware(f, cmd)) yield return r;
            }
            else
            {
                yield return "/Ret:ERROR /Msg:Unknown`command";
            }
        }

        IEnumerable<string> UpdateFirmware(Dictionary<string, string> f, string path)
        {
            Module m = bus.Modules.FirstOrDefault(x => x.IP == (f.ContainsKey("sIP") ? f["sIP"] : ""));
            string dir = path.Replace('\\', Path.DirectorySeparatorChar);
            if (m == null) { yield return "/Ret:ERROR /Msg:Connect`failed /Rec:--- /StopUpdate"; yield break; }
            string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0];
            if (files.Length == 0) { yield return "/Ret:ERROR /Msg:No`firmware`file /Rec:--- /StopUpdate"; yield break; }
            for (int i = 0; i < files.Length; i++)
            {
                string progress = string.Format("Writing`files`({0:X}/{1:X})", i + 1, files.Length);
                yield return "/Ret:OK /Msg:Update /Rec:" + progress + " /KeepCallBack /StartUpdate";
                int blocks = Math.Max(1, (int)((new FileInfo(files[i]).Length + 255) / 256));
                for (int b = 1; b <= blocks; b++)
                {
                    Thread.Sleep(20);
                    yield return string.Format("/Ret:OK /Msg:Update /Rec:{0}`({1:X}/{2:X}) /KeepCallBack /BlockProgress", Path.GetFileName(files[i]).Replace(' ', '`'), b, blocks);
                }
                yield return "/Ret:OK /Msg:Update /Rec:" + progress + " /KeepCallBack /FileProgress";
            }
            lock (busLock) { m.Version++; }
            yield return "/Ret:OK /Msg:Update`finished /Rec:Finished /StopUpdate";
        }

        string Dcon(List<Module> candidates, string cmd, bool noResponse)
        {
            if (cmd.Length < 3) return Timeout;
            int addr;
            try { addr = Convert.ToInt32(cmd.Substring(1, 2), 16); } catch (FormatException) { return Timeout; }
            Module m = candidates.FirstOrDefault(x => x.Address == addr);
            if (m == null) return Timeout;
            string aa = addr.ToString("X2");
            string rest = cmd.Substring(3).ToUpper();
            string reply;
            lock (busLock)
            {
                if (cmd[0] == '$' && rest == "M") reply = "!" + aa + m.Name;
                else if (cmd[0] == '$' && rest == "F") reply = "!" + aa + m.Version.ToString("X4");
                else if (cmd[0] == '@' && rest == "") reply = ">" + m.Outputs.ToString("X2") + m.Inputs.ToString("X2");
                else if (cmd[0] == '@' && rest.Length == 2 && IsHex(rest) && Convert.ToInt32(rest, 16) < (1 << m.DO))
                {
                    m.Outputs = Convert.ToInt32(rest, 16);
                    reply = ">";
                }
                else if (cmd[0] == '~' && rest == "2") reply = "!" + aa + m.WatchdogEnable + m.WatchdogTime.ToString("X2");
                else if (cmd[0] == '~' && rest.Length == 4 && rest[0] == '3' && IsHex(rest.Substring(1)))
                {
                    m.WatchdogEnable = rest[1] == '1' ? 1 : 0;
                    m.WatchdogTime = Convert.ToInt32(rest.Substring(2), 16);
                    reply = "!" + aa;
                }
                else reply = "?" + aa;
            }
            return noResponse ? "/Ret:OK /Msg:Success" : Ok(reply);
        }

        static bool IsHex(string s) { return s.Length > 0 && s.All(Uri.IsHexDigit); }

        /// <summary>
        /// Answers one Modbus request given as hex text: unit or address, function, data.
        /// </summary>
        string Modbus(List<Module> candidates, string frame, bool tcp = false)
        {
            if (frame.Length < 4 || frame.Length % 2 != 0 || !IsHex(frame)) return "/Ret:ERROR /Msg:Invalid`frame";
            byte[] b = Enumerable.Range(0, frame.Length / 2).Select(i => Convert.ToByte(frame.Substring(i * 2, 2), 16)).ToArray();
            Module m = tcp ? candidates.FirstOrDefault() : candidates.FirstOrDefault(x => x.Address == b[0]);
            if (m == null) return Timeout;
            int fn = b[1];
            Func<int, int> word = i => i + 1 < b.Length ? (b[i] << 8) | b[i + 1] : -1;
            int start = word(2), count = word(4);
            List<byte> reply = new List<byte> { b[0], (byte)fn };
            lock (busLock)
            {
                int[] regs = { m.Version, m.WatchdogTime };
                if ((fn == 1 || fn == 2) && start >= 0 && count > 0 && start + count <= (fn == 1 ? m.DO : m.DI))
                {
                    int bits = (fn == 1 ? m.Outputs : m.Inputs) >> start;
                    int bytes = (count + 7) / 8;
                    reply.Add((byte)bytes);
                    for (int i = 0; i < bytes; i++) reply.Add((byte)((bits >> (8 * i)) & (i == bytes - 1 && count % 8 != 0 ? (1 << (count % 8)) - 1 : 0xFF)));
                }
                else if (fn == 3 && start >= 0 && count > 0 && start + count <= regs.Length)
                {
                    reply.Add((byte)(count * 2));
                    for (int i = start; i < start + count; i++) { reply.Add((byte)(regs[i] >> 8)); reply.Add((byte)regs[i]); }
                }
                else if (fn == 5 && start >= 0 && start < m.DO && (count == 0xFF00 || count == 0))
                {
                    m.Outputs = count == 0xFF00 ? m.Outputs | (1 << start) : m.Outputs & ~(1 << start);
                    reply.AddRange(b.Skip(2).Take(4));
                }
                else if (fn == 6 && start == 1 && count >= 0)
                {
                    m.WatchdogTime = count;
                    reply.AddRange(b.Skip(2).Take(4));
                }
                else if (fn == 15 && start >= 0 && count > 0 && start + count <= m.DO && b.Length >= 8)
                {
                    int value = b[7] | (b.Length > 8 ? b[8] << 8 : 0);
                    int mask = ((1 << count) - 1) << start;
                    m.Outputs = (m.Outputs & ~mask) | ((value << start) & mask);
                    reply.AddRange(b.Skip(2).Take(4));
                }
                else if (fn == 16 && start == 1 && count == 1 && b.Length >= 9)
                {
                    m.WatchdogTime = (b[7] << 8) | b[8];
                    reply.AddRange(b.Skip(2).Take(4));
                }
                else
                {
                    reply = new List<byte> { b[0], (byte)(fn | 0x80), (byte)(fn >= 1 && fn <= 6 || fn == 15 || fn == 16 ? 2 : 1) };
                }
            }
            return Ok(string.Concat(reply.Select(x => x.ToString("X2"))));
        }

        /// <summary>
        /// Modbus RTU CRC-16 of a hex frame, as the four hex digits sent (low byte first).
        /// </summary>
        public static string Crc(string hex)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i + 1 < hex.Length; i += 2)
            {
                crc ^= Convert.ToByte(hex.Substring(i, 2), 16);
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return (crc & 0xFF).ToString("X2") + (crc >> 8).ToString("X2");
        }
    }
}
