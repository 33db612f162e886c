namespace Cytator.BluetoothTelephony
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.logoPictureBox = new System.Windows.Forms.PictureBox();
            this.statusLabel = new System.Windows.Forms.Label();
            this.loaderPictureBox = new System.Windows.Forms.PictureBox();
            this.websocketStatusPictureBox = new System.Windows.Forms.PictureBox();
            this.devicesListView = new System.Windows.Forms.ListView();
            this.deviceNameColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.deviceAddressColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.scanButton = new System.Windows.Forms.Button();
            this.connectButton = new System.Windows.Forms.Button();
            this.disconnectButton = new System.Windows.Forms.Button();
            this.logRichTextBox = new System.Windows.Forms.RichTextBox();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.loaderPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.websocketStatusPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // logoPictureBox
            // 
            this.logoPictureBox.Image = global::Cytator.BluetoothTelephony.Properties.Resources.logo;
            this.logoPictureBox.Location = new System.Drawing.Point(12, 12);
            this.logoPictureBox.Name = "logoPictureBox";
            this.logoPictureBox.Size = new System.Drawing.Size(64, 64);
            this.logoPictureBox.TabStop = false;
            // 
            // statusLabel
            // 
            this.statusLabel.AutoSize = true;
            this.statusLabel.Location = new System.Drawing.Point(88, 20);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Text = "Телефон: отключен";
            // 
            // loaderPictureBox
            // 
            this.loaderPictureBox.Image = global::Cytator.BluetoothTelephony.Properties.Resources.loaderBlue;
            this.loaderPictureBox.Location = new System.Drawing.Point(88, 44);
            this.loaderPictureBox.Name = "loaderPictureBox";
            this.loaderPictureBox.Size = new System.Drawing.Size(16, 16);
            this.loaderPictureBox.TabStop = false;
            this.loaderPictureBox.Visible = false;
            // 
            // websocketStatusPictureBox
            // 
            this.websocketStatusPictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.websocketStatusPictureBox.Image = global::Cytator.BluetoothTelephony.Properties.Resources.serverDisconnected;
            this.websocketStatusPictureBox.Location = new System.Drawing.Point(348, 12);
            this.websocketStatusPictureBox.Name = "websocketStatusPictureBox";
            this.websocketStatusPictureBox.Size = new System.Drawing.Size(24, 24);
            this.websocketStatusPictureBox.TabStop = false;
            // 
            // devicesListView
            // 
            this.devicesListView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.devicesListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.deviceNameColumnHeader,
            this.deviceAddressColumnHeader});
            this.devicesListView.FullRowSelect = true;
            this.devicesListView.HideSelection = false;
            this.devicesListView.Location = new System.Drawing.Point(12, 88);
            this.devicesListView.MultiSelect = false;
            this.devicesListView.Name = "devicesListView";
            this.devicesListView.Size = new System.Drawing.Size(360, 120);
            this.devicesListView.TabIndex = 0;
            this.devicesListView.View = System.Windows.Forms.View.Details;
            // 
            // deviceNameColumnHeader
            // 
            this.deviceNameColumnHeader.Text = "Телефон";
            this.deviceNameColumnHeader.Width = 200;
            // 
            // deviceAddressColumnHeader
            // 
            this.deviceAddressColumnHeader.Text = "Адрес";
            this.deviceAddressColumnHeader.Width = 140;
            // 
            // scanButton
            // 
            this.scanButton.Location = new System.Drawing.Point(12, 216);
            this.scanButton.Name = "scanButton";
            this.scanButton.Size = new System.Drawing.Size(110, 28);
            this.scanButton.TabIndex = 1;
            this.scanButton.Text = "Поиск";
            this.scanButton.Click += new System.EventHandler(this.scanButton_Click);
            // 
            // connectButton
            // 
            this.connectButton.Location = new System.Drawing.Point(137, 216);
            this.connectButton.Name = "connectButton";
            this.connectButton.Size = new System.Drawing.Size(110, 28);
            this.connectButton.TabIndex = 2;
            this.connectButton.Text = "Подключить";
            this.connectButton.Click += new System.EventHandler(this.connectButton_Click);
            // 
            // disconnectButton
            // 
            this.disconnectButton.Location = new System.Drawing.Point(262, 216);
            this.disconnectButton.Name = "disconnectButton";
            this.disconnectButton.Size = new System.Drawing.Size(110, 28);
            this.disconnectButton.TabIndex = 3;
            this.disconnectButton.Text = "Отключить";
            this.disconnectButton.Click += new System.EventHandler(this.disconnectButton_Click);
            // 
            // logRichTextBox
            // 
            this.logRichTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.logRichTextBox.Location = new System.Drawing.Point(12, 252);
            this.logRichTextBox.Name = "logRichTextBox";
            this.logRichTextBox.ReadOnly = true;
            this.logRichTextBox.Size = new System.Drawing.Size(360, 197);
            this.logRichTextBox.TabIndex = 4;
            this.logRichTextBox.Text = "";
            // 
            // notifyIcon
            // 
            this.notifyIcon.Icon = global::Cytator.BluetoothTelephony.Properties.Resources.trayDisconnected;
            this.notifyIcon.Text = "Cytator";
            this.notifyIcon.Visible = true;
            this.notifyIcon.DoubleClick += new System.EventHandler(this.notifyIcon_DoubleClick);
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(384, 461);
            this.Controls.Add(this.logoPictureBox);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.loaderPictureBox);
            this.Controls.Add(this.websocketStatusPictureBox);
            this.Controls.Add(this.devicesListView);
            this.Controls.Add(this.scanButton);
            this.Controls.Add(this.connectButton);
            this.Controls.Add(this.disconnectButton);
            this.Controls.Add(this.logRichTextBox);
            this.Icon = global::Cytator.BluetoothTelephony.Properties.Resources.trayDisconnected;
            this.Name = "MainForm";
            this.Text = "Cytator";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.loaderPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.websocketStatusPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PictureBox logoPictureBox;
        internal System.Windows.Forms.Label statusLabel;
        internal System.Windows.Forms.PictureBox loaderPictureBox;
        internal System.Windows.Forms.PictureBox websocketStatusPictureBox;
        internal System.Windows.Forms.ListView devicesListView;
        private System.Windows.Forms.ColumnHeader deviceNameColumnHeader;
        private System.Windows.Forms.ColumnHeader deviceAddressColumnHeader;
        internal System.Windows.Forms.Button scanButton;
        internal System.Windows.Forms.Button connectButton;
        internal System.Windows.Forms.Button disconnectButton;
        internal System.Windows.Forms.RichTextBox logRichTextBox;
        private System.Windows.Forms.NotifyIcon notifyIcon;
    }
}
