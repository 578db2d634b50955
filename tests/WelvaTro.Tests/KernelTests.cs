using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace WelvaTro.Tests
{
    /// <summary>The three ways the program's TCPClientNoBlock asks the kernel stand-in.</summary>
    public class KernelTests : IClassFixture<KernelFixture>
    {
        static List<string> Search(TCPClientNoBlock client, string message)
        {
            var lines = new List<string>();
            var done = new ManualResetEvent(false);
            client.UsingCount++;
            client.SearchModules(message, line => { lock (lines) lines.Add(line); if (line.Contains("FINISH") || line.Contains("ERROR")) done.Set(); });
            Assert.True(done.WaitOne(20000));
            // The search's end also ends this client's last use: it closes.
            Assert.True(SpinWait.SpinUntil(() => !client.Is_Connect, 5000));
            return lines;
        }

        [Fact]
        public void BlockingRequestsGetOneReplyLine()
        {
            var client = new TCPClientNoBlock("127.0.0.1", 35770);
            string reply = "";
            client.SendData("gethostcominfo\n", ref reply);
            Assert.Equal("!,COM3:Simulated RS-485 bus,COM4:Simulated RS-485 bus (empty)", reply);
            client.SendData("gethostipv4ipinfo\n", ref reply);
            Assert.Equal("!,Ethernet:127.0.0.1", reply);
            client.Close();
        }

        [Fact]
        public void SearchFollowsTheInterfaceSettings()
        {
            var client = new TCPClientNoBlock("127.0.0.1", 35770);
            string reply = "";
            client.SendData("getinterface:COM3\n", ref reply);
            string[] saved = reply.Split(',');
            try
            {
                // Addresses 1..8, DCON and Modbus RTU, 115200 only: finds the modules at 1 and 2,
                // not the one at 5 that runs at 9600.
                List<string> lines = Search(client, "startsearchmodules:COM3\n");
                Assert.Contains("NEW,1,C7060[1:DCON:115200:N81]", lines);
                Assert.Contains("NEW,10,C7060[2:MBRTU:115200:N81]", lines);
                Assert.DoesNotContain(lines, l => l.Contains("[5:"));
                Assert.Equal("FINISH", lines[lines.Count - 1]);
                Assert.Equal(17, lines.Count);

                // DCON at 9600 only: now the module at 5 is found and the others are not.
                client.Connect();
                client.SendData("setinterface:COM3,1,8,1,400,1,1,20\n", ref reply);
                Assert.Equal("!", reply);
                lines = Search(client, "startsearchmodules:COM3\n");
                Assert.Equal(new[] { "NEW,5,C7060[5:DCON:9600:N81]" }, lines.FindAll(l => l.StartsWith("NEW")));
            }
            finally
            {
                client.Connect();
                client.SendData("setinterface:COM3," + string.Join(",", saved, 1, 7) + "\n", ref reply);
                client.Close();
            }
        }

        [Fact]
        public void IndexedWriteThenReadReturnsTheNewState()
        {
            var client = new TCPClientNoBlock("127.0.0.1", 35770);
            var replies = new List<string>();
            var got = new ManualResetEvent(false);
            client.SendData("SendCOM /COM:COM3 /Pro:DCON /Par:N81 /Bau:115200 /Add:01 /Cmd:@0105\n", r => replies.Add(r));
            client.SendData("SendCOM /COM:COM3 /Pro:DCON /Par:N81 /Bau:115200 /Add:01 /Cmd:@01\n", r => { replies.Add(r); got.Set(); });
            Assert.True(got.WaitOne(5000));
            Assert.EndsWith("/Ret:OK /Msg:Success /Rec:>", replies[0]);
            Assert.EndsWith("/Ret:OK /Msg:Success /Rec:>0505", replies[1]);

            // Another baud rate reaches no module: the timeout answer.
            got.Reset();
            client.SendData("SendCOM /COM:COM3 /Pro:DCON /Par:N81 /Bau:9600 /Add:01 /Cmd:@01\n", r => { replies.Add(r); got.Set(); });
            Assert.True(got.WaitOne(5000));
            Assert.EndsWith("/Ret:ERROR /Msg:Timeout", replies[2]);
            client.Close();
        }

        [Fact]
        public void ModbusRtuChecksOrAddsTheCrc()
        {
            var client = new TCPClientNoBlock("127.0.0.1", 35770);
            var replies = new List<string>();
            var got = new CountdownEvent(3);
            // Without a CRC under /CRC:true the kernel adds it; with a wrong one under /CRC:false
            // the frame is refused; with the right one it is taken as it is.
            client.SendData("SendCOM /COM:COM3 /Pro:MBRTU /Par:N81 /Bau:115200 /ECh:None /CRC:true /Cmd:02,03,00,00,00,01\n", r => { replies.Add(r); got.Signal(); });
            client.SendData("SendCOM /COM:COM3 /Pro:MBRTU /Par:N81 /Bau:115200 /ECh:None /CRC:false /Cmd:02,03,00,00,00,01,00,00\n", r => { replies.Add(r); got.Signal(); });
            client.SendData("SendCOM /COM:COM3 /Pro:MBRTU /Par:N81 /Bau:115200 /ECh:None /CRC:false /Cmd:02,03,00,00,00,01,84,39\n", r => { replies.Add(r); got.Signal(); });
            Assert.True(got.Wait(5000));
            Assert.EndsWith("/Rec:0203020105", replies[0]);
            Assert.EndsWith("/Ret:ERROR /Msg:CRC`ERROR", replies[1]);
            Assert.EndsWith("/Rec:0203020105", replies[2]);
            client.Close();
        }
    }
}
