/*
 * Tests SetStream and NetStream against the NetServer program, started once through a Lazy that
 * the constructor forces, serving a temp folder that holds clip.bin. Two tests put a local
 * TcpListener in its place: one leaves the port closed so connects fail, the other plays the
 * server side of the wire by hand. As that peer reads it, each request is one byte, then an Int32
 * length and that many bytes. Each reply is a status byte and an Int32 count, followed on a read
 * by that many data bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace SLMediaPlayer.Tests
{
    /// <summary>
    /// SetStream and NetStream against the NetServer replacement, started once on 127.0.0.1:4503.
    /// </summary>
    public class NetServerTests : PluginTest
    {
        private static readonly byte[] Served = Enumerable.Range(0, 32000).Select(i => (byte)(i % 251)).ToArray();
        private static readonly Lazy<bool> Server = new Lazy<bool>(() =>
        {
            string folder = Directory.CreateTempSubdirectory("netserver").FullName;
            File.WriteAllBytes(Path.Combine(folder, "clip.bin"), Served);
            NetServer.Program.Start(folder);
            return true;
        });

        public NetServerTests()
        {
            Assert.True(Server.Value);
        }

        [Fact]
        public void SetStreamPlaysAServedFile()
        {
            OnUi(() => Player.SetStream("clip.bin"));
            WaitForPageCall("_onStateChanged_(3)");
            Assert.Equal("00:00:02", OnUi(() => Player.lblTotalTime.Text));
        }

        [Fact]
        public void SetStreamShowsWhyAnUnservedNameFails()
        {
            OnUi(() => Player.SetStream("nothing.bin"));
            // The unserved name has to produce exactly one message, and it must contain this text.
            Assert.Contains("Open file failed.", Assert.Single(Messages));
        }

        [Fact]
        public void NetStreamSeeksAndReadsTheServedFile()
        {
            NetStream stream = new NetStream("127.0.0.1", 4503, null);
            stream.Open("clip.bin", FileAccess.Read, FileShare.Read, FileMode.Open);
            byte[] buffer = new byte[4];
            Assert.Equal(32000, stream.Length);
            // Reading 4 bytes at 100 leaves the position at 104, so seeking 6 from Current lands
            // on 110. Seeking -2 from End lands on 31,998, where only 2 bytes remain, and the next
            // Read returns 0.
            Assert.Equal(100, stream.Seek(100, SeekOrigin.Begin));
            Assert.Equal(4, stream.Read(buffer, 0, 4));
            Assert.Equal(Served.Skip(100).Take(4), buffer);
            Assert.Equal(110, stream.Seek(6, SeekOrigin.Current));
            Assert.Equal(4, stream.Read(buffer, 0, 4));
            Assert.Equal(Served.Skip(110).Take(4), buffer);
            Assert.Equal(31998, stream.Seek(-2, SeekOrigin.End));
            Assert.Equal(2, stream.Read(buffer, 0, 4));
            Assert.Equal(Served.Skip(31998), buffer.Take(2));
            Assert.Equal(0, stream.Read(buffer, 0, 4));
            stream.Close();
        }

        [Fact]
        public void NetStreamOpensAgainAfterAFailedConnect()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The port comes from a listener that is stopped at once, so nothing listens on it and
            // the connect is refused.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            NetStream stream = new NetStream("127.0.0.1", port, null);
            // Each Open closes the failed socket and connects anew.
            Assert.Throws<Exception>(() => stream.Open("clip.bin", FileAccess.Read, FileShare.Read, FileMode.Open));
            Assert.Throws<Exception>(() => stream.Open("clip.bin", FileAccess.Read, FileShare.Read, FileMode.Open));
        }

        [Fact]
        public async Task NetStreamRefusesAReplyLongerThanTheCount()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task peer = Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (BinaryReader reader = new BinaryReader(client.GetStream()))
                using (BinaryWriter writer = new BinaryWriter(client.GetStream()))
                {
                    // Open succeeds; the Read of 4 bytes gets 8.
                    reader.ReadByte();
                    reader.ReadBytes(reader.ReadInt32());
                    writer.Write((byte)0);
                    writer.Write(0);
                    reader.ReadByte();
                    reader.ReadBytes(reader.ReadInt32());
                    writer.Write((byte)0);
                    writer.Write(8);
                    writer.Write(new byte[8]);
                }
            });
            NetStream stream = new NetStream("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, null);
            stream.Open("clip.bin", FileAccess.Read, FileShare.Read, FileMode.Open);
            // Assert.Throws accepts only Exception itself, not a subtype, and the message must
            // match exactly.
            Exception error = Assert.Throws<Exception>(() => stream.Read(new byte[4], 0, 4));
            Assert.Equal("Read file failed.", error.Message);
            // Awaiting the peer surfaces any error it hit and lets it close the socket before the
            // listener stops.
            await peer;
            listener.Stop();
        }
    }
}
