namespace MapManager
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_mapList = new System.Windows.Forms.ListView();
            this.m_nameColumn = new System.Windows.Forms.ColumnHeader();
            this.m_sizeColumn = new System.Windows.Forms.ColumnHeader();
            this.m_crcColumn = new System.Windows.Forms.ColumnHeader();
            this.m_folderLabel = new System.Windows.Forms.Label();
            this.m_folderBox = new System.Windows.Forms.TextBox();
            this.m_downloadButton = new System.Windows.Forms.Button();
            this.m_abortButton = new System.Windows.Forms.Button();
            this.m_progressBar = new System.Windows.Forms.ProgressBar();
            this.m_statusLabel = new System.Windows.Forms.Label();
            this.m_timer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // m_mapList
            // 
            this.m_mapList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_nameColumn,
            this.m_sizeColumn,
            this.m_crcColumn});
            this.m_mapList.Location = new System.Drawing.Point(12, 12);
            this.m_mapList.Name = "m_mapList";
            this.m_mapList.Size = new System.Drawing.Size(456, 260);
            this.m_mapList.View = System.Windows.Forms.View.Details;
            this.m_mapList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.mapListColumnClick);
            // 
            // m_nameColumn
            // 
            this.m_nameColumn.Text = "Name";
            this.m_nameColumn.Width = 200;
            // 
            // m_sizeColumn
            // 
            this.m_sizeColumn.Text = "Size";
            this.m_sizeColumn.Width = 120;
            // 
            // m_crcColumn
            // 
            this.m_crcColumn.Text = "CRC";
            this.m_crcColumn.Width = 110;
            // 
            // m_folderLabel
            // 
            this.m_folderLabel.Location = new System.Drawing.Point(12, 283);
            this.m_folderLabel.Name = "m_folderLabel";
            this.m_folderLabel.Size = new System.Drawing.Size(80, 20);
            this.m_folderLabel.Text = "CS:GO folder";
            // 
            // m_folderBox
            // 
            this.m_folderBox.Location = new System.Drawing.Point(95, 280);
            this.m_folderBox.Name = "m_folderBox";
            this.m_folderBox.Size = new System.Drawing.Size(373, 20);
            // 
            // m_downloadButton
            // 
            this.m_downloadButton.Location = new System.Drawing.Point(12, 310);
            this.m_downloadButton.Name = "m_downloadButton";
            this.m_downloadButton.Size = new System.Drawing.Size(75, 23);
            this.m_downloadButton.Text = "Download";
            this.m_downloadButton.Click += new System.EventHandler(this.downloadButtonClick);
            // 
            // m_abortButton
            // 
            this.m_abortButton.Location = new System.Drawing.Point(93, 310);
            this.m_abortButton.Name = "m_abortButton";
            this.m_abortButton.Size = new System.Drawing.Size(75, 23);
            this.m_abortButton.Text = "Abort";
            this.m_abortButton.Click += new System.EventHandler(this.abortButtonClick);
            // 
            // m_progressBar
            // 
            this.m_progressBar.Location = new System.Drawing.Point(174, 310);
            this.m_progressBar.Name = "m_progressBar";
            this.m_progressBar.Size = new System.Drawing.Size(294, 23);
            // 
            // m_statusLabel
            // 
            this.m_statusLabel.Location = new System.Drawing.Point(12, 345);
            this.m_statusLabel.Name = "m_statusLabel";
            this.m_statusLabel.Size = new System.Drawing.Size(456, 20);
            this.m_statusLabel.Text = "Idle";
            // 
            // m_timer
            // 
            this.m_timer.Enabled = true;
            this.m_timer.Interval = 250;
            this.m_timer.Tick += new System.EventHandler(this.timerTick);
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(480, 377);
            this.Controls.Add(this.m_mapList);
            this.Controls.Add(this.m_folderLabel);
            this.Controls.Add(this.m_folderBox);
            this.Controls.Add(this.m_downloadButton);
            this.Controls.Add(this.m_abortButton);
            this.Controls.Add(this.m_progressBar);
            this.Controls.Add(this.m_statusLabel);
            this.Name = "MainForm";
            this.Text = "MapManager";
            this.Load += new System.EventHandler(this.mainFormLoad);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ListView m_mapList;
        private System.Windows.Forms.ColumnHeader m_nameColumn;
        private System.Windows.Forms.ColumnHeader m_sizeColumn;
        private System.Windows.Forms.ColumnHeader m_crcColumn;
        private System.Windows.Forms.Label m_folderLabel;
        private System.Windows.Forms.TextBox m_folderBox;
        private System.Windows.Forms.Button m_downloadButton;
        private System.Windows.Forms.Button m_abortButton;
        private System.Windows.Forms.ProgressBar m_progressBar;
        private System.Windows.Forms.Label m_statusLabel;
        private System.Windows.Forms.Timer m_timer;
    }
}
