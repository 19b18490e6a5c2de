/*
 * Downloads one file on a background thread, over a raw TCP socket with a hand-built HTTP/1.0 GET,
 * and saves it as csgo.zip in the user's application data folder. startDownload resets any earlier
 * run and starts downloadThread. That thread sends the request, splits the status line and header
 * from the first body bytes, then streams the rest to disk while counting bytes and measuring
 * speed. Callers read Status, Progress, Speed and Downloaded while the worker updates them. When
 * the socket closes, the file is reopened read-only and exposed through Data, and
 * DownloadCompleteEvent is raised on the worker thread.
 */
#region

using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Linq;

#endregion

namespace MapManager
{
    // DOWNLOADER
    public class Downloader
    {
        /// <summary>
        /// m_stream is cleared first because abortDownload closes it when it is non-null; the call
        /// then zeroes the counters and deletes any leftover csgo.zip.
        /// </summary>
        public Downloader()
        {
            m_stream = null;
            abortDownload();
        }

        // BUISNESS LOGIC

        /// <summary>
        ///     Starts downloading file from the uri
        /// </summary>
        public void startDownload(Uri file)
        {
            // The earlier transfer is stopped and its file deleted first; m_downloading is set
            // before the thread starts, so an abortDownload called right after can find the thread
            // to stop.
            abortDownload();
            m_downloading = true;
            m_thread = new Thread(downloadThread);
            m_thread.Start(file);
        }

        /// <summary>
        ///     Aborts downloading process.
        /// </summary>
        public void abortDownload()
        {
            if (m_downloading)
            {
                m_thread.Abort();
                m_thread = null;
            }
            m_fileSize = 0;
            m_downloaded = 0;
            m_downloadSpeed = 0;
            m_code = HttpStatusCode.OK;
            m_status = DownloadStatus.Idle;
                        
            if (m_stream != null)
            {
                m_stream.Close();
                m_stream = null;
            }
            string strPath = Application.UserAppDataPath + "\\csgo.zip";
            if (System.IO.File.Exists(strPath))
            {
                System.IO.File.Delete(strPath);
            }

        }

        private void downloadThread(object fileUriObj)
        {
            try
            {
                m_status = DownloadStatus.SendingRequest;
                Uri fileUri = (Uri) fileUriObj;

                Socket sck = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                sck.Connect(fileUri.Host, fileUri.Port);

                if (!sck.Connected)
                {
                    m_status = DownloadStatus.Error;
                    sck.Close();
                    return;
                }

                // Under HTTP/1.0 the server closes the connection after the response, so a Receive
                // that returns 0 marks the end of the body in the loops below.
                string webRequest = "GET " + fileUri.LocalPath +
                                    " HTTP/1.0 \r\n";
                webRequest += "Host:" + fileUri.Host + "\r\n\r\n";
                var getHeader = Encoding.ASCII.GetBytes(webRequest);

                sck.Send(getHeader);


                string strPath = Application.UserAppDataPath + "\\csgo.zip";
                if (System.IO.File.Exists(strPath))
                {
                    System.IO.File.Delete(strPath);
                }
                // FileMode.CreateNew fails if the file already exists, which is why any leftover
                // copy is deleted just before; FileShare.Read lets others read the partial file.
                m_stream = new FileStream(strPath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Read);
                var buffer = new byte[512];
                int rcv = 0;
                string content = "";
                int fileStartIndex = 0;
                bool headerFlag = false;

                m_downloading = true;
                // Accumulates 512-byte chunks as text until the blank line ending the header
                // appears; the last chunk read stays in buffer for the body write below.
                while (0 < (rcv = sck.Receive(buffer, buffer.Length, SocketFlags.None)))
                {
                    content += Encoding.ASCII.GetString(buffer, 0, rcv);
                    if (content.Contains("\r\n\r\n"))
                    {
                        fileStartIndex = content.IndexOf("\r\n\r\n");
                        headerFlag = true;
                        break;
                    }
                }
                if (headerFlag)
                {
                    string header = content.Substring(0, fileStartIndex + 4);
                    // Splitting on spaces makes the second token the status code: "HTTP/1.0 200
                    // OK" gives "200". Any other code skips the body loop.
                    string[] headerParts = content.Split(' ');

                    m_code = (HttpStatusCode) int.Parse(headerParts[1]);

                    // content.Length - rcv counts the characters received before the last chunk
                    // (ASCII gives one per byte), so this turns the body start into an index in
                    // buffer. Example: chunks of 512 and 300 bytes with the blank line at 600 give
                    // 604 - 512 = 92, and bytes 92 to 299 (208 bytes) are written.
                    int bodyStartInBuffer = fileStartIndex + 4 - (content.Length - rcv);
                    m_stream.Write(buffer, bodyStartInBuffer, (rcv - bodyStartInBuffer));

                    if (header.Contains("Content-Length"))
                    {
                        for (int i = 0; i < headerParts.Length; i++)
                        {
                            if (headerParts[i].Contains("Content-Length"))
                            {
                                // The token after "Content-Length:" holds the number, then "\r\n"
                                // and the next header name, so it is cut at the line break.
                                string fileSizeString = headerParts[i + 1];
                                fileSizeString = fileSizeString.Substring(0, fileSizeString.IndexOf("\r\n"));
                                m_fileSize = int.Parse(fileSizeString);
                                break;
                            }
                        }
                    }
                    //Counted after Content-Length is read, so Progress never sees a count without the size
                    m_downloaded += rcv - bodyStartInBuffer;
                }

                // On responce received.
                var stopWatch = new Stopwatch();
                stopWatch.Start();
                long downloadedSinceTick = 0;
                m_status = DownloadStatus.Downloading;
                // Runs only for status OK; each chunk goes straight to disk and is added to both
                // byte counters.
                while (m_code == HttpStatusCode.OK && 0 < (rcv = sck.Receive(buffer, 0, buffer.Length, SocketFlags.None)))
                {
                    m_stream.Write(buffer, 0, rcv);
                    m_downloaded += rcv;
                    downloadedSinceTick += rcv;

                    // Speed is bytes per second over windows just over one second long: 1,200,000
                    // bytes counted in 1,200 ms gives 1,000,000.
                    if (stopWatch.ElapsedMilliseconds > 1000)
                    {
                        stopWatch.Stop();
                        var timeElapsedInSec = stopWatch.ElapsedMilliseconds / 1000.0;
                        m_downloadSpeed = (int)(downloadedSinceTick / timeElapsedInSec);
                        stopWatch.Reset();
                        stopWatch.Start();
                        downloadedSinceTick = 0;
                    }
                }
                sck.Close();
                

                m_stream.Flush();
                m_stream.Close();
                m_stream = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                // Fires on the worker thread before the status and m_downloading are updated, so
                // handlers still see DownloadInProgress as true.
                if (DownloadCompleteEvent != null)
                {
                    DownloadCompleteEvent(this, new EventArgs());
                }
                m_status = m_code == HttpStatusCode.OK ? DownloadStatus.Idle : DownloadStatus.Error;
                m_downloading = false;
            }
            catch (ThreadAbortException)
            {
                m_status = DownloadStatus.Idle;
                m_downloading = false;
            }
            catch (Exception x)
            {
                m_status = DownloadStatus.Error;
                m_downloading = false;
                // Any other failure, such as a refused connection or an unparsable header, sets
                // Error and shows the message in a dialog from the worker thread.
                MessageBox.Show(x.Message, "Cought an exception in Downloader::downloadThread()", MessageBoxButtons.OK);
            }
        }


        // DATA
        public enum DownloadStatus
        {
            Idle,
            Downloading,
            SendingRequest,
            WaitingForResponce,
            Error
        } ;

        private long m_fileSize;
        public long FileSize
        {
            get
            {
                return m_fileSize;
            }
        }

        private long m_downloaded;
        public long Downloaded
        {
            get
            {
                return m_downloaded;
            }
        }

        public int Progress
        {
            get
            {
                if (m_downloaded == 0)
                {
                    return 0;
                }
                else
                {
                    // Above 1 MiB both values are first cut to whole MiB by integer division, so
                    // progress moves in MiB steps: 5.5 MiB of 10 MiB reads 5 / 10 = 50. Above 1
                    // KiB the same happens in KiB, and smaller files use exact byte counts.
                    if (m_fileSize > (1024 * 1024))
                    {
                        return (int)(((double)(m_downloaded / (1024 * 1024)) / (double)(m_fileSize / (1024 * 1024))) * 100.0);
                    }
                    else
                    {
                        if (m_fileSize > 1024)
                        {
                            return (int)(((double)(m_downloaded / 1024) / (double)(m_fileSize / 1024)) * 100.0);
                        }
                        else
                        {
                            return (int)(((double)(m_downloaded)/(double)(m_fileSize)) * 100.0);
                        }
                    }
                }
            }
        }

        private Stream m_stream;

        private Thread m_thread;

        private HttpStatusCode m_code;

        private bool m_downloading;

        private int m_downloadSpeed;

        public bool DownloadInProgress
        {
            get
            {
                return m_downloading;
            }
        }

        public bool DownloadComplete
        {
            get
            {
                // With no Content-Length header the size stays 0, so this is true only while
                // nothing has been counted, as right after a reset.
                return (m_fileSize == m_downloaded);
            }
        }

        public HttpStatusCode LastRespondStatus
        {
            get
            {
                return m_code;
            }
        }

        private DownloadStatus m_status;
        public DownloadStatus Status
        {
            get
            {
                return m_status;
            }
        }

        public Stream Data
        {
            get
            {
                return m_stream;
            }
        }

        public int Speed
        {
            get
            {
                return m_downloadSpeed;
            }
        }
        public event EventHandler DownloadCompleteEvent;
    }
}
