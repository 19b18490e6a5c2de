using System.Net;
using System.Text;
using Xunit;

namespace MapManager.Tests
{
    public class UpdateCheckerTests
    {
        [Fact]
        public void checkForUpdateReadsVersionAndLinks()
        {
            using (LoopbackServer server = new LoopbackServer())
            {
                server.Bodies["/mappack/MapPack.txt"] = Encoding.ASCII.GetBytes(
                    "Version=2.5\r\nMapZip=http://127.0.0.1:1/banor/csgo.zip\r\nDownload=http://127.0.0.1:1/MapManager_2.5.exe");
                WebRequest.DefaultWebProxy = new WebProxy(server.Address);
                UpdateChecker checker = new UpdateChecker();

                checker.checkForUpdate();

                Assert.Equal(2.5, checker.LatestVersion);
                Assert.Equal("http://127.0.0.1:1/banor/csgo.zip", checker.MapUri.ToString());
                Assert.Equal("http://127.0.0.1:1/MapManager_2.5.exe", checker.UpdateUri.ToString());
            }
        }

        [Fact]
        public void fetchMapListReadsNameSizeAndCrc()
        {
            using (LoopbackServer server = new LoopbackServer())
            {
                server.Bodies["/Maps.txt"] = Encoding.ASCII.GetBytes("\"de_dust2\" 1024 0a1b2c3d\r\n\"aim map\" 77 ffffffff");
                WebRequest.DefaultWebProxy = new WebProxy(server.Address);
                UpdateChecker checker = new UpdateChecker();

                checker.fetchMapList();

                Assert.Equal(2, checker.MapList.Count);
                Assert.Equal("de_dust2", checker.MapList[0].Name);
                Assert.Equal("1024", checker.MapList[0].Size);
                Assert.Equal("0a1b2c3d", checker.MapList[0].CRC);
                Assert.Equal("aim map", checker.MapList[1].Name);
            }
        }
    }
}
