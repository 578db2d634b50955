/*
 * Tests TCPClientNoBlock against a hand-driven server. The nested Kernel listens on a free
 * loopback port, accepts one connection on a background thread and sends "Ready". After that, the
 * test reads each line the client sent and writes replies in whatever pieces it chooses. The first
 * test runs a blocking request while an indexed one is pending and splits the blocking reply
 * across two writes. The second lets an indexed request time out, checks that the next index still
 * gets its own reply, then drops the connection and expects the client to report itself
 * disconnected.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace WelvaTro.Tests
{
    /// <summary>
    /// The kernel link's rules, against a kernel whose replies the test writes itself, piece by
    /// piece, on a loopback port of its own.
    /// </summary>
    public class KernelLinkTests
    {
        sealed class Kernel : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system choose a free port, which is read back into Port after Start.
            /// </summary>
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            TcpClient connection;
            StreamReader reader;
            public int Port;

            public Kernel()
            {
                listener.Start();
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                new Thread(() =>
                {
                    connection = listener.AcceptTcpClient();
                    reader = new StreamReader(connection.GetStream());
                    Write("Ready\r\n");
                }) { IsBackground = true }.Start();
            }

            /// <summary>The next line the program sent.</summary>
            public string Next() { SpinWait.SpinUntil(() => reader != null, 5000); return reader.ReadLine(); }

            /// <summary>
            /// Uses the connection set by the accept thread, so it works only after the client has
            /// connected.
            /// </summary>
            public void Write(string text) { byte[] b = Encoding.UTF8.GetBytes(text); connection.GetStream().Write(b, 0, b.Length); }

            /// <summary>Drops the connection at once, as a kernel that ends does.</summary>
            public void Drop() { connection.LingerState = new LingerOption(true, 0); connection.Close(); }

            /// <summary>
            /// connection is still null if no client ever connected, hence the null-conditional
            /// close.
            /// </summary>
            public void Dispose() { listener.Stop(); connection?.Close(); }
        }

        [Fact]
        public void ABlockingRequestGetsItsSplitReplyWhileAnIndexedOneIsInFlight()
        {
            using (var kernel = new Kernel())
            {
                var client = new TCPClientNoBlock("127.0.0.1", kernel.Port);
                string indexed = null;
                client.SendData("slow\n", r => indexed = r);
                Assert.Equal("/Idx:0 slow", kernel.Next());
                string reply = "";
                var ask = new Thread(() => client.SendData("ask\n", ref reply));
                ask.Start();
                Assert.Equal("ask", kernel.Next());
                // The indexed reply comes first, then the blocking reply in two writes 100 ms
                // apart; the blocking call must still return the joined "!,part" and leave the
                // indexed line to the callback.
                kernel.Write("/Idx:0 /Ret:OK\r\n");
                kernel.Write("!,par");
                Thread.Sleep(100);
                kernel.Write("t\r\n");
                ask.Join();
                Assert.Equal("!,part", reply);
                Assert.True(SpinWait.SpinUntil(() => indexed != null, 3000));
                Assert.Equal("/Idx:0 /Ret:OK", indexed);
                client.Close();
            }
        }

        [Fact]
        public void ATimedOutCommandLeavesTheNextReplyWholeAndADroppedKernelEndsTheLink()
        {
            using (var kernel = new Kernel())
            {
                var client = new TCPClientNoBlock("127.0.0.1", kernel.Port);
                string lost = null, next = null;
                client.SendData("lost\n", r => lost = r);
                Assert.Equal("/Idx:0 lost", kernel.Next());
                // The server never answers, so the client itself completes the callback with the
                // timeout error within 8 seconds.
                Assert.True(SpinWait.SpinUntil(() => lost != null, 8000));
                Assert.Equal("/Ret:ERROR /Msg:Kernel`Timeout", lost);
                client.SendData("next\n", r => next = r);
                Assert.Equal("/Idx:1 next", kernel.Next());
                kernel.Write("/Idx:1 /Ret:OK\r\n");
                Assert.True(SpinWait.SpinUntil(() => next != null, 3000));
                Assert.Equal("/Idx:1 /Ret:OK", next);

                // Commands queued when the kernel goes end the link, not the program.
                kernel.Drop();
                for (int i = 0; i < 3; i++) client.SendData("queued\n", r => { });
                Assert.True(SpinWait.SpinUntil(() => !client.Is_Connect, 5000));
                client.Close();
            }
        }
    }
}
