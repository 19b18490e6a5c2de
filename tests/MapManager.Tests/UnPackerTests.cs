/*
 * Checks that the unpacker writes a zip entry under the target folder, keeping its subfolders. It
 * also checks that an entry whose name leads outside the folder is not written, waiting on the
 * completion event each time.
 */
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace MapManager.Tests
{
    public class UnPackerTests
    {
        [Fact]
        public void unpackWritesTheFilesUnderTheFolder()
        {
            string folder = LoopbackServer.newFolder();
            byte[] data = Encoding.ASCII.GetBytes("new map");
            UnPacker unPacker = new UnPacker();
            ManualResetEvent done = new ManualResetEvent(false);
            unPacker.UnpackCompleteEvent += delegate { done.Set(); };

            unPacker.unpack(new MemoryStream(LoopbackServer.zip("csgo/maps/de_test.bsp", data)), folder);

            Assert.True(done.WaitOne(10000));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(folder, "csgo", "maps", "de_test.bsp")));

            //An entry that climbs out of the folder is not written
            done.Reset();
            // With folder "/tmp/abc", the entry "../abc.bsp" would land at "/tmp/abc.bsp", the
            // path checked below.
            unPacker.unpack(new MemoryStream(LoopbackServer.zip("../" + Path.GetFileName(folder) + ".bsp", data)), folder);

            Assert.True(done.WaitOne(10000));
            Assert.False(File.Exists(folder + ".bsp"));
        }
    }
}
