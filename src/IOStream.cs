/*
 * Presents a file that page script opens, reads and seeks as a read-oriented Stream, calling
 * script functions through HtmlPage.Plugin.Invoke and passing bytes as Base64 text. Open first
 * closes any earlier handle. It then opens the file and copies the first and last 256 KB into two
 * arrays, so reads and seeks that fall inside those ranges never reach the script. Open, Close,
 * Write, Read and Seek run their script calls on the dispatcher thread. From any other thread they
 * queue the work with BeginInvoke and block on the single shared AutoResetEvent until the queued
 * delegate signals it. _currentPos is the position this class reports, and _handle is the script's
 * handle, 0 when nothing is open.
 */
using System;
using System.IO;
using System.Windows;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Browser;

namespace SLMediaPlayer
{
    class IOStream : Stream
    {
        Dispatcher _disp;
        /// <summary>
        /// Number of bytes in _header that hold file data: the smaller of the array size and the
        /// file length. Positions below it are served from _header.
        /// </summary>
        long _headerLength;
        /// <summary>
        /// Number of trailing file bytes held at the start of _tail: 256 KB, or 0 when the two
        /// caches would overlap. Positions from _totalLength - _tailLength upward are served from
        /// _tail.
        /// </summary>
        long _tailLength;
        /// <summary>
        /// Kept in step by cached reads, local seeks and each script seek, whose returned position
        /// overwrites it.
        /// </summary>
        long _currentPos;
        /// <summary>
        /// File length, queried once while opening; both cache ranges are computed from it.
        /// </summary>
        long _totalLength;
        byte[] _header = new byte[256 * 1024];
        byte[] _tail = new byte[256 * 1024];
        /// <summary>
        /// Script-side handle returned by CreateStream; 0 means nothing is open, and _Close then
        /// makes no script call.
        /// </summary>
        uint _handle;

        //事件通知对象
        AutoResetEvent _event = new AutoResetEvent(false);

        /// <summary>
        /// A null dispatcher selects the application's current dispatcher, so every later
        /// CheckAccess has a dispatcher to test.
        /// </summary>
        public IOStream(Dispatcher disp)
        {
            _disp = disp;
            if (_disp == null)
                _disp = Deployment.Current.Dispatcher;
        }

        public void Open(string fileName, FileAccess access, FileShare share, FileMode mode)
        {
            //关闭之前打开的文件
            Close();
            try
            {
                //在UI线程上调用
                if (_disp.CheckAccess())
                {
                    // Already on the dispatcher thread, so the script is called directly and any
                    // script exception propagates unchanged to the caller.
                    _OpenAndReadHeadTail(fileName, access, share, mode);
                }
                else
                {
                    //切换到UI线程上操作，操作完成后向事件通知对象发信号
                    // A script exception is flagged and rethrown after the wait, as in Read.
                    bool except = false;
                    // The lambda writes the captured flag on the dispatcher thread, and this
                    // thread reads it only after WaitOne returns. The original exception is
                    // replaced by a bare IOException.
                    _disp.BeginInvoke(() =>
                    {
                        try
                        {
                            _OpenAndReadHeadTail(fileName, access, share, mode);
                        }
                        catch (Exception ex)
                        {
                            except = true;
                        }
                        finally
                        {
                            // Signalled in finally, so the waiting thread is released even when
                            // opening or reading fails.
                            _event.Set();
                        }
                    });
                    //在当前线程等待，直到前面切换到UI线程操作的线程完成发出信号
                    _event.WaitOne();

                    if (except == true)
                    {
                        throw new IOException();
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// 读出文件头尾
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="access"></param>
        /// <param name="share"></param>
        /// <param name="mode"></param>
        protected void _OpenAndReadHeadTail(string fileName, FileAccess access, FileShare share, FileMode mode)
        {
            _Open(fileName, access, share, mode);
            // Length asks the script for the size using the handle that _Open just stored, so this
            // call must follow _Open.
            _totalLength = Length;

            // Reads up to 256 KB from the start of the file. The script answers in Base64, which
            // is decoded into the start of _header.
            string str = _Read(0, _header.Length);
            Convert.FromBase64String(str).CopyTo(_header, 0);
            // A file shorter than the header cache is held in it whole, and its length ends the cache.
            _headerLength = Math.Min(_header.Length, _totalLength);

            _tailLength = _tail.Length;
            // If the two caches would overlap, the tail is shortened by the header cache's size. For
            // example, with a 400 KB file, 256 + 256 > 400, so the tail length becomes 0 and no
            // bytes are cached at the end.
            if (_tailLength + _headerLength > _totalLength)
                _tailLength -= _header.Length;
            // For a 10,485,760-byte file with a 262,144-byte tail, the script seeks to 10,223,616
            // and the last 256 KB are read into _tail. With a tail of 0, it seeks to the end and
            // reads nothing.
            _Seek(_totalLength - _tailLength, SeekOrigin.Begin);
            str = _Read(0, Convert.ToInt32(_tailLength));
            Convert.FromBase64String(str).CopyTo(_tail, 0);
            // Rewinds the script position. _Seek also sets _currentPos from the script's answer,
            // so reading restarts at the first byte.
            _Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// 用javascript打开文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="access"></param>
        /// <param name="share"></param>
        /// <param name="mode"></param>
        protected void _Open(string fileName, FileAccess access, FileShare share, FileMode mode)
        {
            // The script's return value becomes the handle used by every later script call until
            // _Close resets it.
            _handle = 
                Convert.ToUInt32(HtmlPage.Plugin.Invoke("CreateStream", fileName, (int)access, (int)share, (int)mode));
        }

        /// <summary>
        /// 关闭文件
        /// </summary>
        public override void Close()
        {
            base.Close();
            // Open calls Close before each open, so this path also runs when no file is open;
            // _Close then skips the script call.
            if (_disp.CheckAccess())
            {
                _Close();
            }
            else
            {
                _disp.BeginInvoke(() =>
                {
                    _Close();
                    _event.Set();
                });
                // Close returns only after the queued delegate has cleared the handle.
                _event.WaitOne();
            }
        }
        protected void _Close()
        {
            if (_handle != 0)
                HtmlPage.Plugin.Invoke("CloseStream", _handle);
            _handle = 0;
        }

        /// <summary>
        /// 写数据
        /// 因流媒体插件不支持同一插件被javascript访问，就通过Dispatcher解决此问题
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // Converted on the calling thread, so only the Base64 string is handed to the
            // dispatcher. Write does not change _currentPos.
            string str = Convert.ToBase64String(buffer, offset, count);
            if (_disp.CheckAccess())
            {
                _Write(str);
            }
            else
            {
                _disp.BeginInvoke(() =>
                {
                    _Write(str);
                    _event.Set();
                });
                _event.WaitOne();
            }
        }
        private void _Write(String str)
        {
            HtmlPage.Plugin.Invoke("WriteStream", _handle, str);
        }

        /// <summary>
        /// 读数据
        /// 因流媒体插件不支持同一插件被javascript访问，就通过Dispatcher解决此问题
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            //如果在头部直接读出
            if (_currentPos < _headerLength)
            {
                // Header branch: the read is clipped at the header end. For example, at position
                // 262,000 with count 4096 and a 262,144-byte header, only 144 bytes are returned.
                long readLength = count;
                if (readLength + _currentPos >= _headerLength)
                    readLength = _headerLength - _currentPos;

                // _currentPos fits in an int here because it is below _headerLength, which is at
                // most 256 KB.
                Array.Copy(_header, Convert.ToInt32(_currentPos), buffer, offset, Convert.ToInt32(readLength));
                _currentPos += readLength;
                // The script side reads on from its own position, so it is moved to where the header ends.
                if (_currentPos == _headerLength)
                    Seek(_currentPos, SeekOrigin.Begin);

                return Convert.ToInt32(readLength);
            }

            //如果在尾部直接读出
            if (_currentPos >= _totalLength - _tailLength)
            {
                // Tail branch: the read is clipped at the file end. For example, at 10,485,000 in
                // a 10,485,760-byte file, a 4096-byte request returns 760 bytes. At the very end
                // it returns 0.
                long readLength = count;
                if (readLength + _currentPos > _totalLength)
                    readLength = _totalLength - _currentPos;

                // Index into _tail is the distance from the tail start. In the example above it is
                // 10,485,000 + 262,144 - 10,485,760 = 261,384.
                Array.Copy(_tail, Convert.ToInt32(_currentPos + _tailLength - _totalLength),
                    buffer, offset, Convert.ToInt32(readLength));

                _currentPos += readLength;
                return Convert.ToInt32(readLength);
            }

            // Middle of the file: the script reads from its own position. That position is kept in
            // step by the reseek at the header end and by the script seeks in Seek.
            try
            {
                string str = "";
                bool except = false;
                if (_disp.CheckAccess())
                {
                    str = _Read(offset, count);
                }
                else
                {
                    _disp.BeginInvoke(() =>
                    {
                        try
                        {
                            str = _Read(offset, count);
                        }
                        catch (Exception ex)
                        {
                            except = true;
                        }
                        finally
                        {
                            _event.Set();
                        }
                    });
                    _event.WaitOne();

                    // The flag set in the queued delegate is turned into an IOException on the
                    // calling thread.
                    if (except == true)
                    {
                        throw new IOException();
                    }
                }

                // An empty string from the script is reported as 0 bytes, which callers of
                // Stream.Read take as end of stream.
                if (str.Length == 0)
                    return 0;

                byte[] buf = Convert.FromBase64String(str);
                buf.CopyTo(buffer, offset);
                // Advances by the number of bytes actually decoded, which can be fewer than count.
                _currentPos += buf.Length;

                return buf.Length;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Must run on the dispatcher thread. Returns whatever ReadStream returns, cast to string,
        /// as Base64 text.
        /// </summary>
        private string _Read(int offset, int count)
        {
           return (string)HtmlPage.Plugin.Invoke("ReadStream", _handle, offset, count);
        }

        /// <summary>
        /// 获取和设置当前流中的位置。
        /// 当前缓存机制下，不能直接指定位置。
        /// </summary>
        public override long Position
        {
            // Both accessors throw; the position can only be moved through Seek, which maintains
            // _currentPos.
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
        /// 获取流的总长度
        /// </summary>
        public override long Length
        {
            get
            {
                try
                {
                    // Each access makes a GetStreamLength script call with the current handle, on
                    // whatever thread reads the property.
                    return Convert.ToInt64(HtmlPage.Plugin.Invoke("GetStreamLength", _handle));
                }
                catch (Exception ex)
                {
                    throw;
                }
            }
        }

        public override void Flush()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 流是否能读
        /// </summary>
        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// 流是否能写
        /// </summary>
        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }

        // Summary:
        //     获取一个表示当前流是否支持查找的值。
        //
        // Returns:
        //     如果流支持查找，则为 true，如果流不支持查找，则为 false。
        public override bool CanSeek
        {
            get { return true; }
        }

        /// <summary>
        /// 设置当前流的长度
        /// </summary>
        /// <param name="value"></param>
        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 查找
        /// 因流媒体插件不支持同一插件被javascript访问，就通过Dispatcher解决此问题
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="origin"></param>
        /// <returns></returns>
        public override long Seek(long offset, SeekOrigin origin)
        {
            // Resolves an absolute position first. With _currentPos 1000, Current and offset 500
            // give 1500; with End and offset -100 on a 10,485,760-byte file, it gives 10,485,660.
            long pos = offset;
            switch (origin)
            {
                case SeekOrigin.Current:
                    pos += _currentPos;
                    break;
                case SeekOrigin.End:
                    pos += _totalLength;
                    break;
            }
            // Inside the header cache only the local position changes. Read's header branch
            // reseeks the script when the header end is reached.
            if (pos < _headerLength)
            {
                _currentPos = pos;
                return _currentPos;
            }
            // Inside the tail cache only the local position changes, because tail reads never ask
            // the script.
            if (pos >= _totalLength - _tailLength)
            {
                _currentPos = pos;
                return _currentPos;
            }
            
            //存贮Seek返回值
            long retPos = 0;
            // Between the caches the script is moved to the absolute position, and its answer
            // becomes the result.
            if (_disp.CheckAccess())
            {
                retPos = _Seek(pos, SeekOrigin.Begin);
            }
            else
            {
                _disp.BeginInvoke(() =>
                {
                    try
                    {
                        retPos = _Seek(pos, SeekOrigin.Begin);
                    }
                    catch (Exception ex)
                    {
                        // -1 marks failure inside the queued delegate. A script answer of -1 on
                        // the inline path is treated the same way below.
                        retPos = -1;
                    }
                    finally
                    {
                        _event.Set();
                    }
                });
                _event.WaitOne();
            }
            if (retPos == -1)
            {
                throw new IOException();
            }
            return retPos;
        }
        /// <summary>
        /// The offset is passed as a double because script numbers are doubles. The returned
        /// position is stored as the local position.
        /// </summary>
        private long _Seek(long offset, SeekOrigin origin)
        {
            try
            {
                // The position returned by the script becomes the new local position.
                _currentPos =
                    Convert.ToInt64(HtmlPage.Plugin.Invoke("SeekStream", _handle, (double)offset, origin));
                return _currentPos;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
    }
}
