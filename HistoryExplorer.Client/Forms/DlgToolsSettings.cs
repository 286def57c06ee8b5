/*
 * This is an options dialog for the compare tool, notifications and the special-folder filters.
 * OnShown fills the controls from Database settings and UserSettings. The two notification
 * checkboxes write to UserSettings as soon as they change. The compare-tool choice, its command
 * and the four folder flags are saved only when Close is clicked. If any folder flag changed, the
 * included files are rebuilt in a wait dialog and the main form then refreshes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using HistoryExplorer.Client.Logic;
using HistoryExplorer.DataHandler;

namespace HistoryExplorer.Client.Forms
{
    public class DlgToolsSettings : Form
    {
        private System.ComponentModel.IContainer components;
        private Button btnClose;
        private FolderBrowserDialog dbFolderBrowseDialog;
        private TextBox textBoxOther;
        private ComboBox comboBoxDiff;
        private Label label12;
        private Label label11;
        private Label labelOther;
        private CheckBox checkBoxFileSavedNotifiers;
        private GroupBox groupBox6;
        private GroupBox groupBox1;
        private CheckBox checkBoxFileSizeNotification;
        private GroupBox groupBox2;
        private CheckBox checkShowTemporary;
        private CheckBox checkShowEncrypted;
        private CheckBox checkShowHidden;
        private CheckBox checkShowSystem;

        public DlgToolsSettings()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Set in BtnCloseClick when any of the four folder checkboxes differs from the stored
        /// UserSettings value.
        /// </summary>
        private bool needsUpdate;
        private bool initiating;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Forms Designer generated code

        private void InitializeComponent()
        {
            this.labelOther = new Label();
            this.textBoxOther = new TextBox();
            this.comboBoxDiff = new ComboBox();
            this.label12 = new Label();
            this.label11 = new Label();
            this.checkBoxFileSavedNotifiers = new CheckBox();
            this.btnClose = new Button();
            this.dbFolderBrowseDialog = new FolderBrowserDialog();
            this.groupBox6 = new GroupBox();
            this.checkBoxFileSizeNotification = new CheckBox();
            this.groupBox1 = new GroupBox();
            this.groupBox2 = new GroupBox();
            this.checkShowHidden = new CheckBox();
            this.checkShowSystem = new CheckBox();
            this.checkShowTemporary = new CheckBox();
            this.checkShowEncrypted = new CheckBox();
            this.groupBox6.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelOther
            // 
            this.labelOther.AutoSize = true;
            this.labelOther.Enabled = false;
            this.labelOther.Location = new Point(12, 86);
            this.labelOther.Name = "labelOther";
            this.labelOther.Size = new Size(348, 13);
            this.labelOther.TabIndex = 4;
            this.labelOther.Text = "Command example: \"C:\\program files\\WinMerge\\WinMerge.exe\" %1 %2";
            // 
            // textBoxOther
            // 
            this.textBoxOther.Enabled = false;
            this.textBoxOther.Location = new Point(15, 106);
            this.textBoxOther.Name = "textBoxOther";
            this.textBoxOther.Size = new Size(352, 20);
            this.textBoxOther.TabIndex = 3;
            // 
            // comboBoxDiff
            // 
            this.comboBoxDiff.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxDiff.FormattingEnabled = true;
            this.comboBoxDiff.Items.AddRange(new object[] {
                "None",
                "WinMerge",
                "KDiff",
                "DiffMerge",
                "Beyond Compare",
                "ExamDiff Pro",
                "Other..."});
            this.comboBoxDiff.Location = new Point(100, 58);
            this.comboBoxDiff.Name = "comboBoxDiff";
            this.comboBoxDiff.Size = new Size(215, 21);
            this.comboBoxDiff.TabIndex = 2;
            this.comboBoxDiff.SelectedIndexChanged += new EventHandler(this.comboBoxDiff_SelectedIndexChanged);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new Point(12, 61);
            this.label12.Name = "label12";
            this.label12.Size = new Size(82, 13);
            this.label12.TabIndex = 1;
            this.label12.Text = "Comparison tool";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new Point(12, 16);
            this.label11.Name = "label11";
            this.label11.Size = new Size(303, 39);
            this.label11.TabIndex = 0;
            this.label11.Text = "If you have a file comparison tool installed History Explorer can \r\nuse it to compare files. The most common programs will be \r\nautomatically detected, others can be specified manually.";
            // 
            // checkBoxFileSavedNotifiers
            // 
            this.checkBoxFileSavedNotifiers.AutoSize = true;
            this.checkBoxFileSavedNotifiers.Checked = true;
            this.checkBoxFileSavedNotifiers.CheckState = CheckState.Checked;
            this.checkBoxFileSavedNotifiers.Location = new Point(15, 17);
            this.checkBoxFileSavedNotifiers.Name = "checkBoxFileSavedNotifiers";
            this.checkBoxFileSavedNotifiers.Size = new Size(228, 17);
            this.checkBoxFileSavedNotifiers.TabIndex = 4;
            this.checkBoxFileSavedNotifiers.Text = "Show a message every time a file is saved.";
            this.checkBoxFileSavedNotifiers.UseVisualStyleBackColor = true;
            this.checkBoxFileSavedNotifiers.CheckedChanged += new EventHandler(this.checkBoxSavedFilesNotifiers_CheckedChanged);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnClose.Location = new Point(313, 309);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new EventHandler(this.BtnCloseClick);
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.checkBoxFileSizeNotification);
            this.groupBox6.Controls.Add(this.checkBoxFileSavedNotifiers);
            this.groupBox6.Location = new Point(12, 157);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new Size(376, 68);
            this.groupBox6.TabIndex = 22;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Notifications";
            // 
            // checkBoxFileSizeNotification
            // 
            this.checkBoxFileSizeNotification.AutoSize = true;
            this.checkBoxFileSizeNotification.Checked = true;
            this.checkBoxFileSizeNotification.CheckState = CheckState.Checked;
            this.checkBoxFileSizeNotification.Location = new Point(15, 40);
            this.checkBoxFileSizeNotification.Name = "checkBoxFileSizeNotification";
            this.checkBoxFileSizeNotification.Size = new Size(159, 17);
            this.checkBoxFileSizeNotification.TabIndex = 5;
            this.checkBoxFileSizeNotification.Text = "Show when files are too big.";
            this.checkBoxFileSizeNotification.UseVisualStyleBackColor = true;
            this.checkBoxFileSizeNotification.CheckedChanged += new EventHandler(this.checkBoxFileSizeNotification_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label11);
            this.groupBox1.Controls.Add(this.label12);
            this.groupBox1.Controls.Add(this.labelOther);
            this.groupBox1.Controls.Add(this.comboBoxDiff);
            this.groupBox1.Controls.Add(this.textBoxOther);
            this.groupBox1.Location = new Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(376, 139);
            this.groupBox1.TabIndex = 23;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Compare Files";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.checkShowTemporary);
            this.groupBox2.Controls.Add(this.checkShowEncrypted);
            this.groupBox2.Controls.Add(this.checkShowHidden);
            this.groupBox2.Controls.Add(this.checkShowSystem);
            this.groupBox2.Location = new Point(12, 231);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(376, 68);
            this.groupBox2.TabIndex = 23;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Handling of special folders";
            // 
            // checkShowHidden
            // 
            this.checkShowHidden.AutoSize = true;
            this.checkShowHidden.Checked = true;
            this.checkShowHidden.CheckState = CheckState.Checked;
            this.checkShowHidden.Location = new Point(15, 40);
            this.checkShowHidden.Name = "checkShowHidden";
            this.checkShowHidden.Size = new Size(124, 17);
            this.checkShowHidden.TabIndex = 5;
            this.checkShowHidden.Text = "Show Hidden folders";
            this.checkShowHidden.UseVisualStyleBackColor = true;
            // 
            // checkShowSystem
            // 
            this.checkShowSystem.AutoSize = true;
            this.checkShowSystem.Checked = true;
            this.checkShowSystem.CheckState = CheckState.Checked;
            this.checkShowSystem.Location = new Point(15, 17);
            this.checkShowSystem.Name = "checkShowSystem";
            this.checkShowSystem.Size = new Size(124, 17);
            this.checkShowSystem.TabIndex = 4;
            this.checkShowSystem.Text = "Show System folders";
            this.checkShowSystem.UseVisualStyleBackColor = true;
            // 
            // checkShowTemporary
            // 
            this.checkShowTemporary.AutoSize = true;
            this.checkShowTemporary.Checked = true;
            this.checkShowTemporary.CheckState = CheckState.Checked;
            this.checkShowTemporary.Location = new Point(145, 40);
            this.checkShowTemporary.Name = "checkShowTemporary";
            this.checkShowTemporary.Size = new Size(140, 17);
            this.checkShowTemporary.TabIndex = 7;
            this.checkShowTemporary.Text = "Show Temporary folders";
            this.checkShowTemporary.UseVisualStyleBackColor = true;
            // 
            // checkShowEncrypted
            // 
            this.checkShowEncrypted.AutoSize = true;
            this.checkShowEncrypted.Checked = true;
            this.checkShowEncrypted.CheckState = CheckState.Checked;
            this.checkShowEncrypted.Location = new Point(145, 17);
            this.checkShowEncrypted.Name = "checkShowEncrypted";
            this.checkShowEncrypted.Size = new Size(138, 17);
            this.checkShowEncrypted.TabIndex = 6;
            this.checkShowEncrypted.Text = "Show Encrypted folders";
            this.checkShowEncrypted.UseVisualStyleBackColor = true;
            // 
            // DlgToolsSettings
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(400, 344);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox6);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.Name = "DlgToolsSettings";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Options";
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
        
        [System.ComponentModel.EditorBrowsable()]
        protected override void OnShown(EventArgs e)
        {
            initiating = true;
            
            base.OnShown(e);

            string compareTool = Database.GetSetting("CompareTool");
            // When the stored name selects an item, comboBoxDiff_SelectedIndexChanged runs. A
            // stored tool whose executable is no longer found therefore shows the message while
            // the dialog opens, and the selection falls back to None.
            comboBoxDiff.SelectedItem = compareTool;

            textBoxOther.Text = Database.GetSetting("CompareToolCommand");

            // The designer starts these boxes checked, so a stored false fires CheckedChanged here
            // and writes the same value back to UserSettings.
            checkBoxFileSavedNotifiers.Checked = UserSettings.ShowNotificationsUpdatedFiles;
            checkBoxFileSizeNotification.Checked = UserSettings.ShowNotificationsBigFiles;
            checkShowEncrypted.Checked = UserSettings.IncludeEncryptedFolders;
            checkShowHidden.Checked = UserSettings.IncludeHiddenFolders;
            checkShowSystem.Checked = UserSettings.IncludeSystemFolders;
            checkShowTemporary.Checked = UserSettings.IncludeTemporaryFolders;
            
            needsUpdate = false;
            initiating = false;
        }
        
        private void BtnCloseClick(object sender, EventArgs e)
        {
            // This comparison must run before the values are assigned back to UserSettings further
            // down, or it would always be false. For example, a stored IncludeHiddenFolders of
            // true with the box now unchecked gives true.
            needsUpdate = UserSettings.IncludeEncryptedFolders != checkShowEncrypted.Checked
                || UserSettings.IncludeHiddenFolders != checkShowHidden.Checked
                || UserSettings.IncludeSystemFolders != checkShowSystem.Checked
                || UserSettings.IncludeTemporaryFolders != checkShowTemporary.Checked;

            // With no selection (SelectedIndex -1), the stored CompareTool stays as it was, but
            // the command text is still saved below.
            if (comboBoxDiff.SelectedIndex > -1 && comboBoxDiff.SelectedItem != null)
            {
                Database.SetSetting("CompareTool", comboBoxDiff.SelectedItem.ToString());
            }
            Database.SetSetting("CompareToolCommand", textBoxOther.Text);
            UserSettings.IncludeEncryptedFolders = checkShowEncrypted.Checked;
            UserSettings.IncludeHiddenFolders = checkShowHidden.Checked;
            UserSettings.IncludeSystemFolders = checkShowSystem.Checked;
            UserSettings.IncludeTemporaryFolders = checkShowTemporary.Checked;

            // The included files are rebuilt with the new folder options in the modal wait
            // dialog before the main form refreshes, so the refresh sees the new set.
            if (needsUpdate == true)
            {
                using (DlgPleaseWait dlg = new DlgPleaseWait())
                {
                    dlg.SetModeUpdateIncludedFiles();   // choose mode of operation
                    dlg.ShowDialog();
                }

                HistoryExplorer.Client.Logic.Utils.mainForm.RefreshData();
            }
            
            Close();
        }
        
        void comboBoxDiff_SelectedIndexChanged(object sender, EventArgs e)
        {
            // None and Other... need no executable. Each named tool is resolved through
            // Utils.GetCompareToolExe and must exist on disk.
            if (comboBoxDiff.SelectedItem.ToString() != "None" &&
                comboBoxDiff.SelectedItem.ToString() != "Other...")
            {
                if (!System.IO.File.Exists(Utils.GetCompareToolExe(comboBoxDiff.SelectedItem.ToString())))
                {
                	MessageBox.Show("The software couldn't be found. Please install it and try again.");
                    // Changing the selection re-enters this handler with None, and that call
                    // disables the Other controls. The return skips repeating that work.
                    comboBoxDiff.SelectedItem = "None";
                    return;
                }
            }

            // The custom command label and textbox are editable only for Other...
            labelOther.Enabled = (comboBoxDiff.SelectedItem.ToString() == "Other...");
            textBoxOther.Enabled = (comboBoxDiff.SelectedItem.ToString() == "Other...");
        }

        /// <summary>
        /// Notification flags take effect at once. Closing the dialog is not needed to keep them.
        /// </summary>
        void checkBoxSavedFilesNotifiers_CheckedChanged(object sender, EventArgs e)
        {
            UserSettings.ShowNotificationsUpdatedFiles = checkBoxFileSavedNotifiers.Checked;
        }

        void checkBoxFileSizeNotification_CheckedChanged(object sender, EventArgs e)
        {
            UserSettings.ShowNotificationsBigFiles = checkBoxFileSizeNotification.Checked;
        }
    }
}
