/*
 * Builds the question from the two counts and, on Delete, turns the three radio buttons into two
 * flags; the disk-only option starts checked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace HistoryExplorer.Client.Forms
{
    /// <summary>
    /// Asks what to delete for the selected items: their history, the files on disk, or both.
    /// After OK the caller reads deleteHistory and deleteWindowsFile.
    /// </summary>
    public class DlgDeleteFile : Form
    {
        public bool deleteHistory;
        public bool deleteWindowsFile;
        private Label labelText;
        private RadioButton radioHistory;
        private RadioButton radioDisk;
        private RadioButton radioBoth;
        private Button buttonOk;
        private Button buttonCancel;

        public DlgDeleteFile(int fileCount, int folderCount)
        {
            InitializeComponent();
            // For example, 2 files and 1 folder read "2 files and 1 folder", and 3 folders alone
            // read "3 folders".
            string items = "";
            if (fileCount > 0)
                items = fileCount + (fileCount == 1 ? " file" : " files");
            if (folderCount > 0)
                items += (items == "" ? "" : " and ") + folderCount + (folderCount == 1 ? " folder" : " folders");
            labelText.Text = "What do you want to delete for the selected " + items + "?";
        }

        private void ButtonOkClick(object sender, EventArgs e)
        {
            // Set only here, so after Cancel or the close box both flags stay false.
            deleteHistory = radioHistory.Checked || radioBoth.Checked;
            deleteWindowsFile = radioDisk.Checked || radioBoth.Checked;
        }

        private void InitializeComponent()
        {
            this.labelText = new Label();
            this.radioHistory = new RadioButton();
            this.radioDisk = new RadioButton();
            this.radioBoth = new RadioButton();
            this.buttonOk = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            this.labelText.Location = new Point(12, 12);
            this.labelText.Size = new Size(316, 32);
            this.radioHistory.Location = new Point(12, 48);
            this.radioHistory.Size = new Size(316, 20);
            this.radioHistory.TabIndex = 0;
            this.radioHistory.Text = "The history only (the items stay on disk)";
            this.radioDisk.Checked = true;
            this.radioDisk.Location = new Point(12, 70);
            this.radioDisk.Size = new Size(316, 20);
            this.radioDisk.TabIndex = 1;
            this.radioDisk.Text = "The items on disk only (the history is kept)";
            this.radioBoth.Location = new Point(12, 92);
            this.radioBoth.Size = new Size(316, 20);
            this.radioBoth.TabIndex = 2;
            this.radioBoth.Text = "Both the history and the items on disk";
            this.buttonOk.DialogResult = DialogResult.OK;
            this.buttonOk.Location = new Point(172, 124);
            this.buttonOk.Size = new Size(75, 23);
            this.buttonOk.TabIndex = 3;
            this.buttonOk.Text = "Delete";
            this.buttonOk.Click += new EventHandler(this.ButtonOkClick);
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(253, 124);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "Cancel";
            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(340, 159);
            this.Controls.Add(this.labelText);
            this.Controls.Add(this.radioHistory);
            this.Controls.Add(this.radioDisk);
            this.Controls.Add(this.radioBoth);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgDeleteFile";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Delete";
            this.ResumeLayout(false);
        }
    }
}
