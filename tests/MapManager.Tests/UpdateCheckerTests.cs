/*
 * Tests UpdateChecker against the loopback server, with the default proxy pointed at it. One test
 * checks that the version and both links are read from the "Key=value" file. Another checks that
 * quoted names, which may hold spaces, are read with their size and CRC. The last cuts every
 * answer short and checks that each read still ends and leaves no version and no maps. Each of
 * those reads runs on its own thread while the test thread closes the forms still open, so a
 * message box cannot block the test.
 */
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MapManager.Tests
{
    public class UpdateCheckerTests
    {
        //Runs job on another thread, closing the message boxes it shows; true if it ends within 10 s
        static bool endsWithMessages(ThreadStart job)
        {
            Thread thread = new Thread(job);
            thread.IsBackground = true;
            thread.Start();
            LoopbackServer.waitFor(delegate
            {
                // The forms are copied first because closing one changes Application.OpenForms
                // during the loop.
                foreach (Form box in Application.OpenForms.Cast<Form>().ToArray())
                {
                    // Invoke runs Close on the thread that owns the form.
                    box.Invoke(new MethodInvoker(box.Close));
                }
                return !thread.IsAlive;
            });
            // False if the job is still running after 10 s.
            return !thread.IsAlive;
        }

        [Fact]
        public void checkForUpdateReadsVersionAndLinks()
        {
            using (LoopbackServer server = new LoopbackServer())
            {
                server.Bodies["/mappack/MapPack.txt"] = Encoding.ASCII.GetBytes(
                    "Version=2.5\r\nMapZip=http://127.0.0.1:1/banor/csgo.zip\r\nDownload=http://127.0.0.1:1/MapManager_2.5.exe");
                // The links name port 1, but the proxy sends this request to the loopback server;
                // port 1 is only read back, never fetched.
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

        [Fact]
        public void anAnswerCutShortEndsEachReadWithAnError()
        {
            using (LoopbackServer server = new LoopbackServer())
            {
                server.Bodies["/mappack/MapPack.txt"] = Encoding.ASCII.GetBytes("Version=2.5\r\n");
                server.Bodies["/Maps.txt"] = Encoding.ASCII.GetBytes("\"de_dust2\" 1024 0a1b2c3d\r\n");
                server.Bodies["/mappack/MapManager_2.0.exe"] = Encoding.ASCII.GetBytes("MZ");
                // Each answer announces 10 more bytes than it sends, so every read ends early.
                server.Missing = 10;
                WebRequest.DefaultWebProxy = new WebProxy(server.Address);
                UpdateChecker checker = new UpdateChecker();

                Assert.True(endsWithMessages(checker.checkForUpdate));
                Assert.True(endsWithMessages(checker.fetchMapList));
                Assert.True(endsWithMessages(checker.update));
                Assert.Equal(0, checker.LatestVersion);
                Assert.Empty(checker.MapList);
            }
        }
    }
}
