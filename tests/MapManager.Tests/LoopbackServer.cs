/*
 * Test helpers: a small HTTP server on a random loopback port, a zip builder, a wait that pumps
 * window messages, and a temp folder maker. The server takes one connection at a time on a
 * background thread. It reads the request head, counts it, looks up its path in Bodies and sends
 * an HTTP/1.0 answer before closing the connection. Tests fill Bodies first and point
 * WebRequest.DefaultWebProxy at Address, so requests for any host reach this server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

//The tests share UserAppDataPath's csgo.zip and WebRequest.DefaultWebProxy
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MapManager.Tests
{
    //Test helper: answers HTTP requests on 127.0.0.1 with the body set for the request's path, else 404
    public class LoopbackServer : IDisposable
    {
        TcpListener m_listener;

        /// <summary>
        /// Keyed by absolute path, e.g. "/Maps.txt".
        /// </summary>
        public Dictionary<string, byte[]> Bodies = new Dictionary<string, byte[]>();
        public int Requests;
        //Bytes announced in Content-Length beyond the body, so the answer ends early
        public int Missing;

        public LoopbackServer()
        {
            // Port 0 lets the system choose a free port; Address reads it back.
            m_listener = new TcpListener(IPAddress.Loopback, 0);
            m_listener.Start();
            Thread thread = new Thread(serve);
            // A background thread does not keep the test process alive while it waits in
            // AcceptTcpClient.
            thread.IsBackground = true;
            thread.Start();
        }

        public string Address
        {
            get { return "http://127.0.0.1:" + ((IPEndPoint)m_listener.LocalEndpoint).Port; }
        }

        private void serve()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = m_listener.AcceptTcpClient())
                    {
                        NetworkStream str = client.GetStream();
                        byte[] buffer = new byte[4096];
                        string head = "";
                        // numRead starts at 1 so the loop reads at least once; a read of 0 means
                        // the client closed, ending the loop even without a blank line.
                        int numRead = 1;
                        while (!head.Contains("\r\n\r\n") && numRead > 0)
                        {
                            numRead = str.Read(buffer, 0, buffer.Length);
                            head += Encoding.ASCII.GetString(buffer, 0, numRead);
                        }

                        Requests++;
                        //Proxy-form requests name the whole URI, origin-form ones only the path
                        string path = new Uri(new Uri(Address), head.Split(' ')[1]).AbsolutePath;
                        byte[] body;
                        string status = Bodies.TryGetValue(path, out body) ? "200 OK" : "404 Not Found";
                        // A 404 has no body, so it is sent with length 0 plus Missing.
                        body = body ?? new byte[0];
                        // With a 14 byte body and Missing 10, Content-Length says 24 but only 14
                        // bytes follow before the connection closes.
                        byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.0 " + status + "\r\nContent-Length: " + (body.Length + Missing) + "\r\n\r\n").Concat(body).ToArray();
                        str.Write(answer, 0, answer.Length);
                    }
                }
            }
            catch (SocketException)
            {
                //Stopped by Dispose
            }
        }

        public void Dispose()
        {
            // Stopping the listener makes AcceptTcpClient throw a SocketException, which ends
            // serve.
            m_listener.Stop();
        }

        public static byte[] zip(string name, byte[] data)
        {
            MemoryStream ms = new MemoryStream();
            // Disposing the zip stream finishes the archive; ToArray still works on the closed
            // MemoryStream.
            using (ZipOutputStream zipStream = new ZipOutputStream(ms))
            {
                zipStream.PutNextEntry(new ZipEntry(name));
                zipStream.Write(data, 0, data.Length);
            }
            return ms.ToArray();
        }

        //Pumps this thread's window messages until done() holds or 10 s have passed
        public static void waitFor(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 10000)
            {
                // DoEvents runs callbacks posted with BeginInvoke to this thread. On timeout it
                // returns without failing, so callers assert afterwards.
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static string newFolder()
        {
            // A random name under the temp folder gives each test its own empty folder.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
