/*
 * One form serves both include and exclude: the protected constructor sets name, title, text and
 * check box label, and the public one passes the include wording.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace HistoryExplorer.Client.Forms
{
    /// <summary>
    /// Asks whether the subfolders of the folders being included count too. After OK the caller
    /// reads includeSubfolders.
    /// </summary>
    public class DlgIncludeFolder : Form
    {
        /// <summary>
        /// Stays false after Cancel, although the check box starts checked.
        /// </summary>
        public bool includeSubfolders;
        private Label labelText;
        private CheckBox checkBoxSubfolders;
        private Button buttonOk;
        private Button buttonCancel;

        public DlgIncludeFolder()
            : this("DlgIncludeFolder", "Include Folder", "The selected folders will be included in History Explorer, which will keep the history of their files.", "Include subfolders")
        {
        }

        protected DlgIncludeFolder(string name, string title, string text, string subfoldersText)
        {
            InitializeComponent();
            // Set after InitializeComponent, which sets no name or title, so each caller's values
            // stand.
            this.Name = name;
            this.Text = title;
            this.labelText.Text = text;
            this.checkBoxSubfolders.Text = subfoldersText;
        }

        private void ButtonOkClick(object sender, EventArgs e)
        {
            includeSubfolders = checkBoxSubfolders.Checked;
        }

        private void InitializeComponent()
        {
            this.labelText = new Label();
            this.checkBoxSubfolders = new CheckBox();
            this.buttonOk = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            this.labelText.Location = new Point(12, 12);
            this.labelText.Size = new Size(296, 32);
            this.checkBoxSubfolders.Checked = true;
            this.checkBoxSubfolders.Location = new Point(12, 52);
            this.checkBoxSubfolders.Size = new Size(296, 20);
            this.checkBoxSubfolders.TabIndex = 0;
            this.buttonOk.DialogResult = DialogResult.OK;
            this.buttonOk.Location = new Point(152, 84);
            this.buttonOk.Size = new Size(75, 23);
            this.buttonOk.TabIndex = 1;
            this.buttonOk.Text = "OK";
            this.buttonOk.Click += new EventHandler(this.ButtonOkClick);
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(233, 84);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(320, 119);
            this.Controls.Add(this.labelText);
            this.Controls.Add(this.checkBoxSubfolders);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
