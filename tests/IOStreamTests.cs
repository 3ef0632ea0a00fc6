/*
 * Tests IOStream against page-script file functions that ServeFile plays over a MemoryStream,
 * registered by name in PluginHost.PageFunctions. The read test calls Read in chunks of 100,000
 * bytes until it returns 0, then compares the count and the bytes with the source. The failure
 * test makes CreateStream throw and expects Open to fail both off and on the UI thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Xunit;

namespace SLMediaPlayer.Tests
{
    /// <summary>
    /// IOStream over page script's file functions, which these tests play over a file in memory.
    /// </summary>
    public class IOStreamTests : PluginTest
    {
        private static void ServeFile(byte[] data)
        {
            MemoryStream file = new MemoryStream(data);
            PluginHost.PageFunctions["CreateStream"] = args => 1;
            PluginHost.PageFunctions["CloseStream"] = args => null;
            PluginHost.PageFunctions["GetStreamLength"] = args => file.Length;
            // The handler unboxes the offset as a double and the origin as a SeekOrigin, so
            // IOStream has to pass them boxed in those types or the cast throws.
            PluginHost.PageFunctions["SeekStream"] = args => file.Seek((long)(double)args[1], (SeekOrigin)args[2]);
            PluginHost.PageFunctions["ReadStream"] = args =>
            {
                byte[] buffer = new byte[(int)args[2]];
                // Only the bytes actually read are encoded, so near the end of the file the reply
                // is shorter, and after it empty.
                return Convert.ToBase64String(buffer, 0, file.Read(buffer, 0, buffer.Length));
            };
        }

        [Theory]
        [InlineData(1000)]
        [InlineData(600 * 1024)]
        public void ReadsTheWholeFileInOrderAtTheBufferOffsets(int length)
        {
            // The pattern repeats every 251 bytes, which does not divide 100,000, so a chunk
            // stored at the wrong offset shows up as a mismatch.
            byte[] data = Enumerable.Range(0, length).Select(i => (byte)(i % 251)).ToArray();
            ServeFile(data);
            IOStream stream = new IOStream(null);
            stream.Open("clip.bin", FileAccess.Read, FileShare.Read, FileMode.Open);
            // The extra 100,000 bytes give the last Read at offset total room for a full count.
            byte[] read = new byte[length + 100000];
            int total = 0;
            for (int count; (count = stream.Read(read, total, 100000)) > 0; total += count)
            {
            }
            Assert.Equal(length, total);
            Assert.Equal(data, read.Take(length));
        }

        [Fact]
        public void OpenThrowsWhenTheScriptFails()
        {
            PluginHost.PageFunctions["CreateStream"] = args => throw new InvalidOperationException("no file");
            IOStream stream = new IOStream(null);
            Task open = Task.Run(() => stream.Open("clip.bin", FileAccess.Read, FileShare.Read, FileMode.Open));
            Assert.Throws<AggregateException>(() => open.Wait(TimeSpan.FromSeconds(20)));
            Assert.ThrowsAny<Exception>(() => OnUi(() => stream.Open("clip.bin", FileAccess.Read, FileShare.Read, FileMode.Open)));
        }
    }
}
