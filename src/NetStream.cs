/*
 * Presents a file held by a remote server as a read-only, seekable Stream over one TCP connection,
 * turning each Stream call into a blocking request and reply. Open connects, then sends the file
 * name. Read, Length and Seek each go through Send, which writes a request of one command byte, a
 * four-byte payload length and the payload. Send then reads a reply of one status byte, a
 * four-byte length and the payload, using Recv for exact-length reads. The asynchronous socket
 * calls are made synchronous by waiting on one shared AutoResetEvent. For this reason, operations
 * must not overlap, and Open must precede any other call because _socket is null until then.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using System.Net;

namespace SLMediaPlayer
{
    /// <summary>
    /// NetStream 用于向 NetServer 请求网络文件(NetStream 要配合 NetServer 使用)
    /// </summary>
    class NetStream : Stream
    {
        /// <summary>
        /// The numeric values are the command bytes on the wire: Open 0, Close 1, Read 2, Write 3,
        /// Length 4, SeekBegin 5, SeekCurrent 6, SeekEnd 7.
        /// </summary>
        protected enum SocketCmd
        {
            Open = 0,
            Close,

            Read,
            Write,
            Length,
            SeekBegin,
            SeekCurrent,
            SeekEnd
        };

        Socket _socket;

        string _name;

        int _port;

        Dispatcher _disp;

        /// <summary>
        /// Shared by every connect, send and receive; a completion callback sets it and the calling
        /// thread waits on it. It cannot tell which operation set it, so only one may be in flight.
        /// </summary>
        AutoResetEvent _event = new AutoResetEvent(false);
        public NetStream(string name, int port, Dispatcher disp)
        {
            _name = name;
            _port = port;

            _disp = disp;
            // With no dispatcher given, the application's current deployment dispatcher is stored
            // instead.
            if (_disp == null)
            {
                _disp = Deployment.Current.Dispatcher;
            }
        }

        /// <summary>
        /// Always throws, so callers treat a call to it as the end of their method.
        /// </summary>
        protected void FireError(string msg)
        {
            throw new Exception(msg);
        }

        /// <summary>
        /// Returns exactly len bytes, issuing receives until the buffer is full. For example,
        /// Recv(5) that gets 3 bytes and then 2 moves offset 0→3→5 and len 5→2→0.
        /// </summary>
        protected byte[] Recv(int len)
        {
            int offset = 0;
            bool suc = true;
            byte[] buffer = new byte[len];
            while (len > 0 && suc != false)
            {
                SocketAsyncEventArgs args = new SocketAsyncEventArgs();
                args.RemoteEndPoint = _socket.RemoteEndPoint;

                args.Completed += (s, e) =>
                {
                    if (e == null || e.SocketError != System.Net.Sockets.SocketError.Success)
                    {
                        suc = false;
                    }

                    _event.Set();
                };

                // Each pass receives only into the unfilled tail of the same buffer, starting at
                // offset.
                args.SetBuffer(buffer, offset, len);

                // A false return means the receive finished synchronously and Completed will not
                // be raised, so waiting would block; the error is read from args directly instead.
                if (_socket.ReceiveAsync(args))
                {
                    _event.WaitOne();
                }
                else
                {
                    if (args.SocketError != System.Net.Sockets.SocketError.Success)
                    {
                        FireError("Receive failed: " + args.SocketError);
                    }
                }

                // Zero bytes means the server closed the connection, so an incomplete reply ends
                // with an exception rather than looping forever.
                if (args.BytesTransferred == 0)
                {
                    FireError("recv length 0");
                }

                if (suc)
                {
                    len -= args.BytesTransferred;
                    offset += args.BytesTransferred;
                }
            }

            if (suc)
            {
                return buffer;
            }

            FireError("recv data failed.");

            // Never reached, because FireError throws.
            return null;
        }

        protected byte[] Send(SocketCmd cmd, byte[] buffer)
        {
            return Send(cmd, buffer, int.MaxValue);
        }

        /// <summary>
        /// maxRetLen caps the reply payload that will be read, so a server cannot make Read receive
        /// more than the caller asked for.
        /// </summary>
        private byte[] Send(SocketCmd cmd, byte[] buffer, int maxRetLen)
        {
            SocketAsyncEventArgs args = new SocketAsyncEventArgs();
            args.RemoteEndPoint = _socket.RemoteEndPoint;

            //buffer
            MemoryStream stream = new MemoryStream();
            try
            {
                // For example, Read(…, 4096) sends 9 bytes: command byte 2, the length 4 in
                // BitConverter byte order, then 4096 as four bytes.
                stream.WriteByte(Convert.ToByte(cmd));

                int len = 0;
                // A null payload is sent as length 0 with no body, as Length does.
                if (buffer != null)
                {
                    len = buffer.Length;
                }
                byte[] lenBuf = BitConverter.GetBytes(len);
                stream.Write(lenBuf, 0, lenBuf.Length);

                if (len > 0)
                {
                    stream.Write(buffer, 0, buffer.Length);
                }

                byte[] outBuffer = stream.ToArray();

                args.SetBuffer(outBuffer, 0, outBuffer.Length);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Dispose();
                }
            }

            //send
            bool suc = true;
            args.Completed += (s, e) =>
            {
                if (e == null || e.SocketError != System.Net.Sockets.SocketError.Success)
                {
                    suc = false;
                }

                _event.Set();
            };

            // Same pattern as Recv: wait only when the send completes asynchronously.
            if (_socket.SendAsync(args))
            {
                _event.WaitOne();
            }
            else
            {
                if (args.SocketError != System.Net.Sockets.SocketError.Success)
                {
                    FireError("Send failed: " + args.SocketError);
                }
            }

            if (!suc)
            {
                FireError("send data failed.");
            }

            //ret buffer
            byte[] retBuf = Recv(5/*1byte ret, 4 byte length*/);
            if (retBuf[0] != 0)
            {
                FireError("cmd failed");
            }

            int retLen = BitConverter.ToInt32(retBuf, 1);
            if (retLen > maxRetLen)
            {
                FireError("invalid reply length");
            }

            // A length of 0 or less yields null rather than an empty array; Read treats null as
            // end of stream.
            if (retLen > 0)
            {
                return Recv(retLen);
            }

            return null;
        }

        #region Stream
        /// <summary>
        /// 打开网络流
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="access"></param>
        /// <param name="share"></param>
        /// <param name="mode"></param>
        public void Open(string fileName, FileAccess access, FileShare share, FileMode mode)
        {
            // Any earlier connection is dropped first, so one instance can be reopened on another
            // file.
            Close();

            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            bool suc = true;

            SocketAsyncEventArgs args = new SocketAsyncEventArgs();
            // Asks the runtime to fetch the socket access policy over TCP before connecting.
            args.SocketClientAccessPolicyProtocol = SocketClientAccessPolicyProtocol.Tcp;
            args.RemoteEndPoint = new DnsEndPoint(_name, _port);
            args.Completed += (s, e) =>
            {
                if (e == null || e.SocketError != System.Net.Sockets.SocketError.Success)
                {
                    suc = false;
                }

                _event.Set();
            };

            if (_socket.ConnectAsync(args))
            {
                _event.WaitOne();
            }
            else if (args.SocketError != System.Net.Sockets.SocketError.Success)
            {
                FireError("Connect failed: " + args.SocketError);
            }

            if (!suc)
            {
                FireError("connect failed.");
            }

            UTF8Encoding encoding = new System.Text.UTF8Encoding();
            // The file name is the Open payload, as UTF-8 bytes with no terminator; the length
            // field marks its end.
            byte[] writeBuffer = encoding.GetBytes(fileName);

            try
            {
                Send(SocketCmd.Open, writeBuffer);
            }
            catch (Exception)
            {
                // Any failure in the exchange surfaces only as this message; the original
                // exception is not kept.
                throw new Exception("Open file failed.");
            }
        }

        /// <summary>
        /// 关闭网络流
        /// </summary>
        public override void Close()
        {
            // With no socket, as before Open or after a previous Close, this does nothing.
            if (_socket != null)
            {
                // Shutdown comes before Close so both directions end before the socket is
                // released. A socket whose connect failed has nothing to shut down.
                if (_socket.Connected)
                {
                    _socket.Shutdown(SocketShutdown.Both);
                }
                _socket.Close();
                // Cleared so a later Open or Close sees no connection.
                _socket = null;
            }
        }

        /// <summary>
        /// 对流进行写操作
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 对流进行读操作
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            try
            {
                // The requested count is the payload and also the reply cap, so a reply longer
                // than count is rejected in Send before any data is read.
                byte[] recvBuf = Send(SocketCmd.Read, BitConverter.GetBytes(count), count);
                if (recvBuf == null)
                {
                    return 0;
                }

                if (recvBuf.Length > count)
                {
                    FireError("invalid reply length");
                }

                // Copies into the caller's buffer at offset; the reply may be shorter than count,
                // and its length is what Read returns.
                Array.Copy(recvBuf, 0, buffer, offset, recvBuf.Length);

                return recvBuf.Length;
            }
            catch (Exception)
            {
                // Every failure, including a reply over count, is rethrown with this single
                // message.
                throw new Exception("Read file failed.");
            }
        }

        /// <summary>
        /// 指定流当前的位置。
        /// </summary>
        public override long Position
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// 获取流长度。
        /// </summary>
        public override long Length
        {
            get
            {
                // The reply payload is read as an Int64 taken from its first eight bytes.
                byte[] recvBuf = Send(SocketCmd.Length, null);

                return BitConverter.ToInt64(recvBuf, 0);
            }
        }

        /// <summary>
        /// 清除流的缓冲区内容，并将所有缓冲数据写入初始文件中。
        /// </summary>
        public override void Flush()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 获取一个值，该值指示当前流是否支持读取。
        /// </summary>
        public override bool CanRead
        {
            get { return true; }
        }

        /// <summary>
        /// 获取一个值，该值指示当前流是否支持写入。
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }

        /// <summary>
        /// 获取一个值，该值指示当前流是否支持查找。
        /// </summary>
        public override bool CanSeek
        {
            get { return true; }
        }

        /// <summary>
        /// 设置流的长度
        /// </summary>
        /// <param name="value"></param>
        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 设置当前流中的位置。
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="origin"></param>
        /// <returns></returns>
        public override long Seek(long offset, SeekOrigin origin)
        {
            try
            {
                switch (origin)
                {
                    case SeekOrigin.Begin:
                        {
                            // The offset is sent as eight bytes, and the server's reply is read as
                            // the resulting position.
                            byte[] recvBuf = Send(SocketCmd.SeekBegin, BitConverter.GetBytes(offset));

                            return BitConverter.ToInt64(recvBuf, 0);
                        }
                    case SeekOrigin.Current:
                        {
                            byte[] recvBuf = Send(SocketCmd.SeekCurrent, BitConverter.GetBytes(offset));

                            return BitConverter.ToInt64(recvBuf, 0);
                        }
                    case SeekOrigin.End:
                        {
                            byte[] recvBuf = Send(SocketCmd.SeekEnd, BitConverter.GetBytes(offset));

                            return BitConverter.ToInt64(recvBuf, 0);
                        }
                }
            }
            catch (Exception)
            {
                throw new Exception("Seek file failed.");
            }

            // Reached only for an origin outside the three SeekOrigin cases, which yields -1.
            return -1;
        }
        #endregion Stream
    }
}
