/*
 * Sets up the map download window and drives its work. On load it checks the published version
 * against ProgramVersion, offers an update only when the published one is higher, then fills the
 * list with one row per map. The Download button starts fetching the archive named by the update
 * checker. The downloader's and unpacker's completion events are marshalled back to the UI thread
 * with BeginInvoke, so unpacking only starts after a finished download with an OK status. A 250 ms
 * timer polls the downloader first, then the unpacker, for progress and status text.
 */
using System;
using System.Net;
using System.Windows.Forms;

namespace MapManager
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Compared with UpdateChecker.LatestVersion on load; an equal version such as 1.0 gives no
        /// prompt.
        /// </summary>
        const double ProgramVersion = 1.0;

        UpdateChecker m_updateChecker;
        Downloader m_downloader;
        UnPacker m_unPacker;
        ListViewColumnSorter m_sorter;

        public MainForm()
        {
            InitializeComponent();
            m_updateChecker = new UpdateChecker();
            m_downloader = new Downloader();
            m_unPacker = new UnPacker();
            m_sorter = new ListViewColumnSorter();
            // ListView.Sort uses this sorter, so its column and order decide the row order.
            m_mapList.ListViewItemSorter = m_sorter;
            m_downloader.DownloadCompleteEvent += downloadComplete;
            m_unPacker.UnpackCompleteEvent += unpackComplete;
        }

        private void mainFormLoad(object sender, EventArgs e)
        {
            // checkForUpdate must run before LatestVersion is read; the && skips the message box
            // unless the version is higher.
            m_updateChecker.checkForUpdate();
            if (m_updateChecker.LatestVersion > ProgramVersion &&
                MessageBox.Show("Version " + m_updateChecker.LatestVersion + " is available. Update now?",
                                "Update",
                                MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                m_updateChecker.update();
            }

            m_updateChecker.fetchMapList();
            foreach (CsGoMap map in m_updateChecker.MapList)
            {
                // Values go in the designer's column order: Name, Size, CRC.
                m_mapList.Items.Add(new ListViewItem(new string[] { map.Name, map.Size, map.CRC }));
            }
        }

        private void mapListColumnClick(object sender, ColumnClickEventArgs e)
        {
            // A second click on a column sorted ascending flips it to descending. Any other click
            // sorts that column ascending, e.g. clicks on column 0 give ascending, descending,
            // ascending.
            if (e.Column == m_sorter.SortColumn && m_sorter.Order == SortOrder.Ascending)
            {
                m_sorter.Order = SortOrder.Descending;
            }
            else
            {
                m_sorter.SortColumn = e.Column;
                m_sorter.Order = SortOrder.Ascending;
            }
            m_mapList.Sort();
        }

        private void downloadButtonClick(object sender, EventArgs e)
        {
            // Only an empty box is refused; any other text is passed to the unpacker unchecked.
            if (m_folderBox.Text.Length == 0)
            {
                m_statusLabel.Text = "Enter the CS:GO folder first";
                return;
            }
            m_downloader.startDownload(m_updateChecker.MapUri);
        }

        private void abortButtonClick(object sender, EventArgs e)
        {
            // Both stages are aborted because either may be running when the button is pressed.
            m_unPacker.abort();
            m_downloader.abortDownload();
            m_progressBar.Value = 0;
            m_statusLabel.Text = "Aborted";
        }

        //Called on the download thread
        private void downloadComplete(object sender, EventArgs e)
        {
            BeginInvoke(new MethodInvoker(unpackDownload));
        }

        private void unpackDownload()
        {
            if (m_downloader.LastRespondStatus == HttpStatusCode.OK)
            {
                // The folder is read when the download ends, not when Download was clicked.
                m_unPacker.unpack(m_downloader.Data, m_folderBox.Text);
            }
            else
            {
                // Any status but OK stops here with its enum name, e.g. "Download failed:
                // NotFound".
                m_statusLabel.Text = "Download failed: " + m_downloader.LastRespondStatus;
            }
        }

        //Called on the unpack thread
        private void unpackComplete(object sender, EventArgs e)
        {
            BeginInvoke(new MethodInvoker(showInstalled));
        }

        private void showInstalled()
        {
            m_progressBar.Value = 100;
            m_statusLabel.Text = "Maps installed";
        }

        private void timerTick(object sender, EventArgs e)
        {
            // The download is checked first, so unpack progress only shows once no download is
            // running.
            if (m_downloader.DownloadInProgress)
            {
                m_progressBar.Value = m_downloader.Progress;
                // Speed is divided by 1024 to show KB/s.
                m_statusLabel.Text = m_downloader.Status + " " + m_downloader.Speed / 1024 + " KB/s";
            }
            else if (m_unPacker.UnpackInProgress)
            {
                m_progressBar.Value = m_unPacker.Progress;
                m_statusLabel.Text = m_unPacker.Status + " " + m_unPacker.CurrentFile;
            }
        }
    }
}
