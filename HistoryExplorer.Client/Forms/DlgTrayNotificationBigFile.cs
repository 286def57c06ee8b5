/*
 * Shows a small always-on-top notice in the bottom-right corner that lists files which were not
 * saved, and then fades itself out. The constructor fills the list from the names it is given. A
 * polling timer then replaces that list with the current unnotified files and redraws it when the
 * count changes. A second timer drives the fade, and hovering over or leaving the window changes
 * its interval. The checkbox writes the user's choice to the settings as soon as it is toggled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using HistoryExplorer.Client.Logic;
using System.Threading;
using System.IO;
using HistoryExplorer.DataHandler;
using HistoryExplorer.Client.Model;

namespace HistoryExplorer.Client.Forms {
    public class DlgTrayNotificationBigFile : DlgFaderBase {
        private Label label1;
        private System.Windows.Forms.Timer timer1;
        private CheckBox checkBoxshowNotification;
        private ListBox listBox1;
        private System.Windows.Forms.Timer timerUpdateFileList;
        private Label labelDesc;
        private System.ComponentModel.IContainer components;
        private List<string> fileNames = new List<string>();
        /// <summary>
        /// fileNames must be set before InitializeComponent runs, and FillList must run after it,
        /// because FillList writes to controls that only exist once InitializeComponent has created
        /// them.
        /// </summary>
        public DlgTrayNotificationBigFile(List<string> fileNames)
            : base(true) {
            this.fileNames = fileNames;
            this.InitializeComponent();
            this.FillList();
        }

        /// <summary>
        /// Exactly one file gets the singular heading, and any other count, including 0, gets the
        /// counted plural, so 3 files give "The following 3 files weren't saved:". Only the file
        /// names are listed, without their folders.
        /// </summary>
        private void FillList() {
            if (this.fileNames.Count == 1) {
                this.labelDesc.Text = "The following file wasn't saved:";
            } else {
                this.labelDesc.Text = "The following " + this.fileNames.Count.ToString() + " files weren't saved:";
            }
            this.listBox1.Items.Clear();
            foreach (string fileName in this.fileNames) {
                this.listBox1.Items.Add( Path.GetFileName(fileName) );
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && this.components != null) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void Notification_Load(object sender, EventArgs e) {
            int screenWidth, screenHeight;
            Rectangle rec = Screen.PrimaryScreen.WorkingArea;
            screenWidth = rec.Width;
            screenHeight = Screen.PrimaryScreen.WorkingArea.Height;
            this.Left = screenWidth - this.Width;
            this.Top = screenHeight - this.Height;
            this.timer1.Enabled = true;
        }

        private void timer1_Tick(object sender, EventArgs e) {
            this.FadeOut(true);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.checkBoxshowNotification = new System.Windows.Forms.CheckBox();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.timerUpdateFileList = new System.Windows.Forms.Timer(this.components);
            this.labelDesc = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(9, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(228, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "File size too big!";
            // 
            // timer1
            // 
            this.timer1.Interval = 3500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // checkBoxshowNotification
            // 
            this.checkBoxshowNotification.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.checkBoxshowNotification.AutoSize = true;
            this.checkBoxshowNotification.Checked = true;
            this.checkBoxshowNotification.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxshowNotification.Location = new System.Drawing.Point(12, 101);
            this.checkBoxshowNotification.Name = "checkBoxshowNotification";
            this.checkBoxshowNotification.Size = new System.Drawing.Size(179, 17);
            this.checkBoxshowNotification.TabIndex = 3;
            this.checkBoxshowNotification.Text = "Show this message in the future.";
            this.checkBoxshowNotification.UseVisualStyleBackColor = true;
            this.checkBoxshowNotification.CheckedChanged += new System.EventHandler(this.checkBoxshowNotification_CheckedChanged);
            // 
            // listBox1
            // 
            this.listBox1.FormattingEnabled = true;
            this.listBox1.Location = new System.Drawing.Point(12, 42);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(218, 56);
            this.listBox1.TabIndex = 4;
            // 
            // timerUpdateFileList
            // 
            this.timerUpdateFileList.Enabled = true;
            this.timerUpdateFileList.Tick += new System.EventHandler(this.timerUpdateFileList_Tick);
            // 
            // labelDesc
            // 
            this.labelDesc.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDesc.Location = new System.Drawing.Point(9, 24);
            this.labelDesc.Name = "labelDesc";
            this.labelDesc.Size = new System.Drawing.Size(228, 15);
            this.labelDesc.TabIndex = 5;
            this.labelDesc.Text = "The following file(s) weren\'t saved:";
            // 
            // DlgTrayNotificationBigFile
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(194)))), ((int)(((byte)(194)))));
            this.ClientSize = new System.Drawing.Size(242, 130);
            this.Controls.Add(this.labelDesc);
            this.Controls.Add(this.listBox1);
            this.Controls.Add(this.checkBoxshowNotification);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "DlgTrayNotificationBigFile";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Information from History Explorer";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.Notification_Load);
            this.MouseEnter += new System.EventHandler(this.Notification_MouseEnter);
            this.MouseLeave += new System.EventHandler(this.Notification_MouseLeave);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void Notification_MouseEnter(object sender, EventArgs e) {
            this.timer1.Interval = 4000;
            this.timer1.Enabled = true;
        }

        /// <summary>
        /// MouseLeave also fires when the pointer moves onto a child control such as the list, so
        /// the bounds check keeps the fade from being shortened while the pointer is still over the
        /// window.
        /// </summary>
        private void Notification_MouseLeave(object sender, EventArgs e) {
            if (this.Bounds.Contains(Cursor.Position)) {
                return;
            }
            this.timer1.Interval = 1000;
            this.timer1.Enabled = true;
            this.timer1.Start();
        }

        
        private void timerUpdateFileList_Tick(object sender, EventArgs e) {
            UpdateFileList();
        }

        /// <summary>
        /// The poller, left at the default 100 ms interval, is stopped while the files are fetched.
        /// Only a change in the count redraws the list and gives the fade timer a full interval
        /// again.
        /// </summary>
        private void UpdateFileList() {
            this.timerUpdateFileList.Stop();
            int count = fileNames.Count;
            fileNames = HistoryExplorer.Client.Logic.File.GetUnnotifiedBigFiles();
            if (count != fileNames.Count) {
                FillList();
                this.timer1.Stop();
                this.timer1.Start();
            }
            this.timerUpdateFileList.Start();
        }

        private void checkBoxshowNotification_CheckedChanged(object sender, EventArgs e) {
            UserSettings.ShowNotificationsBigFiles = this.checkBoxshowNotification.Checked;
        }
    }
}
