/*
 * Fetches small text files over HTTP with caching disabled, and can download and start a new
 * executable. fetchMapList refills the map list from one line per map; checkForUpdate reads
 * key=value lines that set the latest version and may replace the map zip and download links set
 * by the constructor. update then uses the download link to save update.exe in the user data
 * folder, start it, and exit the application. The three methods share one read loop and report any
 * exception in a message box instead of throwing.
 */
using System;
using System.Net;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Globalization;
using System.Diagnostics;

namespace MapManager
{
    public class UpdateChecker
    {

        /// <summary>
        /// Stays 0 until a Version line is parsed.
        /// </summary>
        double m_latestVersion;
        Uri m_mapLink;
        Uri m_download;
        Uri m_mapList;
        Uri m_update;
        /// <summary>
        /// MapList returns this same object, which fetchMapList clears and refills in place, so a
        /// caller holding it sees the new contents.
        /// </summary>
        List<CsGoMap> m_maps;

        public UpdateChecker()
        {
            m_latestVersion = 0;
            m_update = new Uri("http://updates.example/mappack/MapPack.txt");
            m_mapLink = new Uri("http://maps.example/banor/csgo.zip");
            m_mapList = new Uri("http://maps.example/Maps.txt");
            m_download = new Uri("http://updates.example/mappack/MapManager_2.0.exe");
            m_maps = new List<CsGoMap>();
        }

        public List<CsGoMap> MapList
        {
            get { return m_maps; }
        }

        public void fetchMapList()
        {
            try
            {
                m_maps.Clear();

                HttpWebRequest webreq = (HttpWebRequest)WebRequest.Create(m_mapList);
                // NoCacheNoStore makes every call fetch a fresh copy instead of a cached one.
                webreq.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
                HttpWebResponse webres = (HttpWebResponse)webreq.GetResponse();

                if (0 == webres.ContentLength)
                {
                    // The list was cleared above, so an empty response leaves it empty.
                    return;
                }

                //Read text in file
                Stream ms = new MemoryStream();
                Stream str = webres.GetResponseStream();
                byte[] data = new byte[4096];
                long size = 0;
                long toRead = webres.ContentLength;
                // toRead is -1 when the response has no length header; reading then goes on until
                // Read returns 0. With a known length, a 0 read before size reaches it throws.
                while (size != toRead)
                {
                    //Download file
                    int numRead = str.Read(data, 0, data.Length);
                    size += numRead;

                    if (numRead > 0)
                    {
                        ms.Write(data, 0, numRead);
                    }
                    else if (numRead == 0 && toRead == -1)
                    {
                        break;
                    }
                    else if (numRead == 0)
                    {
                        throw new EndOfStreamException("The connection closed before the whole file arrived");
                    }
                }

                webres.Close();
                // The memory stream is rewound so the reader starts at the first byte written.
                ms.Seek(0, SeekOrigin.Begin);
                StreamReader reader = new StreamReader(ms);

                while (!reader.EndOfStream)
                {
                    string txt = reader.ReadLine();
                    // For the line "mapA" 45MB some text: dropping the first quote leaves mapA"
                    // 45MB some text; name is mapA; skipping the name, quote and space leaves 45MB
                    // some text; mapSize is 45MB and "some text" is the rest. A line with no quote
                    // or space throws, which ends parsing and keeps the maps added so far.
                    txt = txt.Substring(1);
                    string name = txt.Substring(0, txt.IndexOf('\"'));
                    txt = txt.Substring(name.Length + 2);
                    string mapSize = txt.Substring(0, txt.IndexOf(' '));
                    txt = txt.Substring(mapSize.Length + 1);

                    m_maps.Add(new CsGoMap(name, txt, mapSize));
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Caught an exception in UpdateChecker::fetchMapList()\n\n" + e.Message,
                                   "Exception",
                                   MessageBoxButtons.OK);
            }
        }

        //Check if there are any updates
        public void checkForUpdate()
        {
            try
            {
                HttpWebRequest webreq = (HttpWebRequest)WebRequest.Create(m_update);
                webreq.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);

                HttpWebResponse webres = (HttpWebResponse)webreq.GetResponse();
                if (webres.StatusCode != HttpStatusCode.OK)
                {
                    return;
                }

                if (0 == webres.ContentLength)
                {
                    return;
                }

                //Read text in file
                Stream ms = new MemoryStream();
                Stream str = webres.GetResponseStream();
                byte[] data = new byte[4096];
                long size = 0;
                long toRead = webres.ContentLength;
                while (size != toRead)
                {
                    //Download file
                    int numRead = str.Read(data, 0, data.Length);
                    size += numRead;

                    if (numRead > 0)
                    {
                        ms.Write(data, 0, numRead);
                    }
                    else if (numRead == 0 && toRead == -1)
                    {
                        break;
                    }
                    else if (numRead == 0)
                    {
                        throw new EndOfStreamException("The connection closed before the whole file arrived");
                    }
                }

                webres.Close();
                ms.Seek(0, SeekOrigin.Begin);
                StreamReader reader = new StreamReader(ms);

                while (!reader.EndOfStream)
                {
                    string txt = reader.ReadLine();
                    if (txt.Contains("="))
                    {
                        // Keys are matched by prefix, and the value is everything after the first
                        // '='.
                        if (txt.StartsWith("Version"))
                        {
                            string ver = txt.Substring(txt.IndexOf('=') + 1);
                            // For Version=2.1 the invariant culture reads '.' as the decimal point
                            // whatever the user's locale, giving 2.1.
                            m_latestVersion = Double.Parse(ver, CultureInfo.InvariantCulture);
                        }
                        else if (txt.StartsWith("MapZip"))
                        {
                            // A malformed address makes Uri throw; parsing stops there, and values
                            // set by earlier lines are kept.
                            m_mapLink = new Uri(txt.Substring(txt.IndexOf('=') + 1));
                        }
                        else if (txt.StartsWith("Download"))
                        {
                            m_download = new Uri(txt.Substring(txt.IndexOf('=') + 1));
                        }

                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Caught an exception in UpdateChecker::checkForUpdate()\n\n" + e.Message,
                                   "Exception",
                                   MessageBoxButtons.OK);
            }
        }

        //Update the program
        public void update()
        {
            try
            {
                HttpWebRequest webreq = (HttpWebRequest)WebRequest.Create(m_download);
                HttpWebResponse webres = (HttpWebResponse)webreq.GetResponse();

                if (webres.StatusCode != HttpStatusCode.OK)
                {
                    return;
                }

                if (0 == webres.ContentLength)
                {
                    return;
                }


                // A previous download with the same name is deleted so that FileMode.CreateNew
                // doesn't fail.
                string path = Path.Combine(Application.UserAppDataPath, "update.exe");
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                // Other processes may read the file while it is being written; 512 is the file
                // stream's buffer size.
                Stream fs = new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.Read, 512);

                Stream str = webres.GetResponseStream();
                byte[] data = new byte[4096];
                long size = 0;
                long toRead = webres.ContentLength;
                while (size != toRead)
                {
                    //Download file
                    int numRead = str.Read(data, 0, data.Length);
                    size += numRead;

                    if (numRead > 0)
                    {
                        fs.Write(data, 0, numRead);
                    }
                    else if (numRead == 0 && toRead == -1)
                    {
                        break;
                    }
                    else if (numRead == 0)
                    {
                        throw new EndOfStreamException("The connection closed before the whole file arrived");
                    }
                }

                webres.Close();
                webres = null;
                webreq = null;
                // The file is flushed and closed so the whole download is on disk before it is
                // started.
                fs.Flush();
                fs.Close();
                fs = null;

                ProcessStartInfo info = new ProcessStartInfo();
                // Shell execute starts the downloaded executable the way the shell would open it.
                info.UseShellExecute = true;
                info.FileName = path;
                info.WorkingDirectory = Application.UserAppDataPath;
                Process.Start(info);

                // The application exits after starting the new executable, so the two don't run
                // side by side.
                Application.Exit();
                return;
            }
            catch (Exception e)
            {
                MessageBox.Show("Caught an exception in UpdateChecker::update()\n\n" + e.Message,
                                   "Exception",
                                   MessageBoxButtons.OK);
            }
            
        }

        public double LatestVersion { get { return m_latestVersion; } }
        /// <summary>
        /// Holds the constructor's default until a MapZip line from checkForUpdate replaces it.
        /// </summary>
        public Uri MapUri { get { return m_mapLink; } }
        public Uri UpdateUri { get { return m_download; } }
    }
}
