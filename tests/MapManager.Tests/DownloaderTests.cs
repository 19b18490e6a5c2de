/*
 * Tests the downloader against a loopback HTTP server and a listener that never answers. The first
 * test checks that a served body arrives byte for byte with progress 100, then that a 404 from the
 * same downloader ends in Error. The second checks that abortDownload returns a download still
 * waiting for an answer to Idle.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace MapManager.Tests
{
    public class DownloaderTests
    {
        [Fact]
        public void downloadHoldsTheServedBytes()
        {
            using (LoopbackServer server = new LoopbackServer())
            {
                byte[] body = new byte[100000];
                // A fixed seed makes the random body the same on every run.
                new Random(1).NextBytes(body);
                server.Bodies["/banor/csgo.zip"] = body;
                Downloader downloader = new Downloader();
                ManualResetEvent done = new ManualResetEvent(false);
                downloader.DownloadCompleteEvent += delegate { done.Set(); };

                downloader.startDownload(new Uri(server.Address + "/banor/csgo.zip"));

                // WaitOne returns false after 10 s, failing the test instead of hanging.
                Assert.True(done.WaitOne(10000));
                MemoryStream data = new MemoryStream();
                downloader.Data.CopyTo(data);
                Assert.Equal(body, data.ToArray());
                Assert.True(downloader.DownloadComplete);
                Assert.Equal(100, downloader.Progress);
                downloader.abortDownload();

                //An answer other than OK ends in Error
                server.Bodies.Clear();
                done.Reset();
                downloader.startDownload(new Uri(server.Address + "/banor/csgo.zip"));

                Assert.True(done.WaitOne(10000));
                // The test polls until the flag clears instead of assuming it is clear when the
                // event fires.
                LoopbackServer.waitFor(() => !downloader.DownloadInProgress);
                Assert.Equal(Downloader.DownloadStatus.Error, downloader.Status);
            }
        }

        [Fact]
        public void abortStopsADownloadThatWaitsForAnAnswer()
        {
            // The listener is started but never accepts, so the connection is queued and no answer
            // ever comes.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            Downloader downloader = new Downloader();
            downloader.startDownload(new Uri("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/banor/csgo.zip"));
            // Gives the request time to start before it is aborted.
            Thread.Sleep(200);

            downloader.abortDownload();
            Thread.Sleep(200);

            Assert.False(downloader.DownloadInProgress);
            Assert.Equal(Downloader.DownloadStatus.Idle, downloader.Status);
            silent.Stop();
        }
    }
}
