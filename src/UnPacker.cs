/*
 * Extracts a zip archive read from a stream into a folder on a background thread with SharpZipLib,
 * while other threads poll its progress. unpack aborts any running worker and starts unpackThread,
 * which writes the shared status, entry count, entry index and current name that Status, Progress,
 * CurrentFile and UnpackInProgress read. On success the archive and its input stream are closed,
 * the state returns to Idle and UnpackCompleteEvent is raised on the worker thread. abort stops
 * the worker and resets every field, and the constructor calls it to set starting values.
 */
using System;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace MapManager
{
    public class UnPacker
    {
        public enum UnpackStatus
        { 
            Idle,
            Unpacking,
            Loading,
            Error,
        }

        Thread m_thread; //Thread on which we extract the file
        bool m_unpacking; //Are we currently unpacking?
        string m_currentFile; //Current file being extracted
        int m_numFiles;
        /// <summary>
        /// Zero-based index of the entry being processed; the worker starts it at -1 and increments
        /// it before each entry.
        /// </summary>
        int m_currentFileNum;
        private UnpackStatus m_status;

        //Thread input structure
        struct ThreadInput
        {
            public Stream str;
            public string OutDir;
        }

        //Constructor
        public UnPacker()
        {
            m_thread = null;
            // With no thread yet, abort only resets the fields to their starting values.
            abort();
        }

        //Unpack data in str into directory outPath
        public void unpack(Stream str, string outPath)
        {
            //Abort if unpack is in progress
            if (m_unpacking)
            {
                // The old worker is stopped before m_thread is overwritten, because both threads
                // would write the same fields.
                abort();
            }

            //Prepare thread input
            ThreadInput input;
            input.OutDir = outPath;
            input.str = str;

            //Create thread
            m_thread = new Thread(unpackThread);
            // The struct is boxed into the object argument of the thread method and unboxed there.
            m_thread.Start(input);
        }

        private void unpackThread(Object inputObj)
        {
            ThreadInput input = (ThreadInput)inputObj;

            try
            {
                m_status = UnpackStatus.Unpacking;
                m_unpacking = true;

                ZipFile zf = new ZipFile(input.str);

                m_numFiles = (int)zf.Count;
                m_currentFileNum = -1;

                //Extract the files
                foreach (ZipEntry ze in zf)
                {
                    // -1 plus one gives 0 for the first entry, so the index counts entries already
                    // finished.
                    m_currentFileNum++;
                    m_currentFile = ze.Name;
                    // Directory entries are skipped; the folders are created below from each
                    // file's path.
                    if (ze.IsFile)
                    {
                        byte[] buffer = new byte[4096];
                        Stream str = zf.GetInputStream(ze);
                        String outpath = Path.Combine(input.OutDir, ze.Name);
                        //Skip an entry whose name leads out of the output folder
                        if (!Path.GetFullPath(outpath).StartsWith(Path.GetFullPath(input.OutDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                        {
                            // The trailing separator stops a sibling such as C:\out2 from passing
                            // the prefix test for C:\out; an entry ../x.txt resolves to C:\x.txt
                            // and is skipped here.
                            continue;
                        }
                        String directoryName = Path.GetDirectoryName(outpath);

                        if (directoryName.Length > 0)
                        {
                            // CreateDirectory also creates any missing parent folders.
                            Directory.CreateDirectory(directoryName);
                        }

                        if (File.Exists(outpath))
                        {
                            File.Delete(outpath);
                        }

                        using (FileStream streamWriter = File.Create(outpath))
                        {
                            StreamUtils.Copy(str, streamWriter, buffer);
                        }
                    }
                }

                // With stream ownership set, Close also closes the stream passed to unpack.
                zf.IsStreamOwner = true;
                zf.Close();
                m_unpacking = false;
                m_status = UnpackStatus.Idle;
                if (UnpackCompleteEvent != null)
                {
                    // Handlers run on the worker thread, so any that touch controls must marshal
                    // to the UI thread.
                    UnpackCompleteEvent(this, new EventArgs());
                }
            }
            catch(ThreadAbortException){

                // Thread.Abort from abort lands here; the runtime rethrows the exception after
                // this block, so the thread still ends.
                m_status = UnpackStatus.Idle;
                m_unpacking = false;    
            }
            catch (Exception e)
            {
                m_status = UnpackStatus.Error;
                MessageBox.Show("Caught an exception in UnPacker::unpackThread()\n\n" + e.Message,
                                   "Exception",
                                   MessageBoxButtons.OK);
            }
        }

        public void abort()
        {
            try
            {
                if (null != m_thread)
                {
                    m_thread.Abort();
                }

                m_thread = null;
                m_unpacking = false;
                m_currentFile = "";
                m_numFiles = 0;
                m_currentFileNum = 0;
                m_status = UnpackStatus.Idle;
            }
            catch (Exception)
            {
            }
            
        }

        public event EventHandler UnpackCompleteEvent;
        public bool UnpackInProgress { get { return m_unpacking; } }
        public UnpackStatus Status { get { return m_status; } }
        public int Progress
        {
            get 
            {
                // For 10 entries while entry index 3 is processed, 3 / 10 * 100 gives 30; during
                // the first entry the index is 0, so 0 is returned.
                if (m_numFiles > 0 && m_currentFileNum > 0)
                {
                    return (int)((double)m_currentFileNum / (double)m_numFiles * 100.0);
                }
                else
                {
                    return 0;
                }
            }
        }
        public string CurrentFile { get { return m_currentFile; } }
    }
}
