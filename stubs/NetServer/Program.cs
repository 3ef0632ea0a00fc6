// Stands in for NetServer, the companion file server that SLMediaPlayer's NetStream reads from, written from
// NetStream's calls alone. It serves the files of one folder on 127.0.0.1:4503, each connection on its own thread.
// Request: 1 command byte, a 4-byte length, the payload. Reply: 1 status byte (0 for success), a 4-byte length,
// the data.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SLMediaPlayer.NetServer
{
    /// <summary>
    /// Each connection runs Serve's loop on its own thread and keeps at most one open file. Answer
    /// opens, reads, seeks or closes that file, one request at a time. Serve disposes the file when
    /// the client disconnects or the stream fails. Any exception in a command, such as Read or
    /// Close with no file open, becomes status 1 with an empty reply, and the loop goes on to the
    /// next request.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// The commands, as NetStream's SocketCmd numbers them.
        /// </summary>
        enum Command
        {
            Open = 0,
            Close,
            Read,
            Write,
            Length,
            SeekBegin,
            SeekCurrent,
            SeekEnd
        }

        static void Main(string[] args)
        {
            Start(args.Length > 0 ? args[0] : ".");
            Console.WriteLine("NetServer serving {0} on 127.0.0.1:4503", Path.GetFullPath(args.Length > 0 ? args[0] : "."));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Listens on 127.0.0.1:4503 and serves the files of the folder until the process ends.
        /// </summary>
        public static void Start(string folder)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 4503);
            listener.Start();
            Thread accept = new Thread(() =>
            {
                while (true)
                {
                    Socket client = listener.AcceptSocket();
                    Thread connection = new Thread(() => Serve(client, folder));
                    connection.IsBackground = true;
                    connection.Start();
                }
            });
            accept.IsBackground = true;
            accept.Start();
        }

        static void Serve(Socket client, string folder)
        {
            FileStream file = null;
            using (NetworkStream network = new NetworkStream(client, true))
            using (BinaryReader reader = new BinaryReader(network))
            {
                try
                {
                    while (true)
                    {
                        Command command = (Command)reader.ReadByte();
                        byte[] payload = reader.ReadBytes(reader.ReadInt32());
                        byte[] reply;
                        try
                        {
                            reply = Answer(command, payload, folder, ref file);
                        }
                        catch (Exception)
                        {
                            reply = null;
                        }
                        network.WriteByte(reply == null ? (byte)1 : (byte)0);
                        network.Write(BitConverter.GetBytes(reply == null ? 0 : reply.Length), 0, 4);
                        if (reply != null)
                        {
                            network.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (EndOfStreamException)
                {
                    // The client closed the connection.
                }
                catch (IOException)
                {
                    // The connection was reset.
                }
                finally
                {
                    if (file != null)
                    {
                        file.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Carries out one command; null means it failed.
        /// </summary>
        static byte[] Answer(Command command, byte[] payload, string folder, ref FileStream file)
        {
            switch (command)
            {
                case Command.Open:
                    if (file != null)
                    {
                        file.Dispose();
                    }
                    file = File.OpenRead(Path.Join(folder, Encoding.UTF8.GetString(payload)));
                    return new byte[0];
                case Command.Close:
                    file.Dispose();
                    file = null;
                    return new byte[0];
                case Command.Read:
                    byte[] buffer = new byte[BitConverter.ToInt32(payload, 0)];
                    int read = file.Read(buffer, 0, buffer.Length);
                    Array.Resize(ref buffer, read);
                    return buffer;
                case Command.Length:
                    return BitConverter.GetBytes(file.Length);
                case Command.SeekBegin:
                    return BitConverter.GetBytes(file.Seek(BitConverter.ToInt64(payload, 0), SeekOrigin.Begin));
                case Command.SeekCurrent:
                    return BitConverter.GetBytes(file.Seek(BitConverter.ToInt64(payload, 0), SeekOrigin.Current));
                case Command.SeekEnd:
                    return BitConverter.GetBytes(file.Seek(BitConverter.ToInt64(payload, 0), SeekOrigin.End));
                default:
                    return null;
            }
        }
    }
}
