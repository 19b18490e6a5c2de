/*
 * Runs the form end to end against the loopback server. The server provides the version file, map
 * list and zip, and the default proxy sends every request there. Showing the form lists the maps.
 * Header clicks sort them both ways. A download without a folder is refused, a download into a
 * folder unpacks the zip, and a 404 reports the failure and writes nothing.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MapManager.Tests
{
    //Needs a display: run under xvfb-run
    public class MainFormTests
    {
        [Fact]
        public void startListsMapsAndDownloadIsUnpackedOnlyWhenOk()
        {
            using (LoopbackServer server = new LoopbackServer())
            using (MainForm form = new MainForm())
            {
                // Version 1.0 equals ProgramVersion, so no update message box blocks the test.
                server.Bodies["/mappack/MapPack.txt"] = Encoding.ASCII.GetBytes("Version=1.0\r\nMapZip=" + server.Address + "/banor/csgo.zip");
                server.Bodies["/Maps.txt"] = Encoding.ASCII.GetBytes("\"de_map10\" 10 00000001\r\n\"de_map2\" 20 00000002");
                server.Bodies["/banor/csgo.zip"] = LoopbackServer.zip("csgo/maps/de_map2.bsp", Encoding.ASCII.GetBytes("map"));
                WebRequest.DefaultWebProxy = new WebProxy(server.Address);
                // Show raises Load, which fetches the version and map list before returning.
                form.Show();
                ListView mapList = (ListView)form.Controls["m_mapList"];
                Control folderBox = form.Controls["m_folderBox"];
                Button downloadButton = (Button)form.Controls["m_downloadButton"];
                Control statusLabel = form.Controls["m_statusLabel"];
                // OnColumnClick is protected; invoking it raises ColumnClick so the form's handler
                // runs as on a real click.
                MethodInfo columnClick = typeof(ListView).GetMethod("OnColumnClick", BindingFlags.NonPublic | BindingFlags.Instance);

                Assert.Equal(2, mapList.Items.Count);
                columnClick.Invoke(mapList, new object[] { new ColumnClickEventArgs(0) });
                // The first click sorts ascending, and natural order puts de_map2 before de_map10.
                Assert.Equal("de_map2", mapList.Items[0].Text);
                columnClick.Invoke(mapList, new object[] { new ColumnClickEventArgs(0) });
                Assert.Equal("de_map10", mapList.Items[0].Text);

                downloadButton.PerformClick();
                Thread.Sleep(200);
                Assert.Equal("Enter the CS:GO folder first", statusLabel.Text);
                // Still two requests, the version file and the map list, so the refused click sent
                // no download.
                Assert.Equal(2, server.Requests);

                string folder = LoopbackServer.newFolder();
                folderBox.Text = folder;
                downloadButton.PerformClick();
                // waitFor pumps messages so the completion callbacks posted with BeginInvoke can
                // run on this thread.
                LoopbackServer.waitFor(() => statusLabel.Text == "Maps installed");
                Assert.Equal("map", File.ReadAllText(Path.Combine(folder, "csgo", "maps", "de_map2.bsp")));

                server.Bodies.Remove("/banor/csgo.zip");
                folder = LoopbackServer.newFolder();
                folderBox.Text = folder;
                downloadButton.PerformClick();
                LoopbackServer.waitFor(() => statusLabel.Text.Contains("NotFound"));
                Assert.Equal("Download failed: NotFound", statusLabel.Text);
                // The 404 means unpack never ran, so the new folder stays empty.
                Assert.Empty(Directory.GetFileSystemEntries(folder));
            }
        }
    }
}
