/*
 * Load fills the box from comment, treating null as empty, and selects all of it so typing
 * replaces it; the OK click copies the text back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace HistoryExplorer.Client.Forms
{
    /// <summary>
    /// Edits the comment of a version. The caller sets comment before ShowDialog and reads it
    /// afterwards; only OK changes it, so Cancel and the close box leave it as it was.
    /// </summary>
    public class DlgEditComment : Form
    {
        public string comment;
        private TextBox textBoxComment;
        private Button buttonOk;
        private Button buttonCancel;

        public DlgEditComment()
        {
            InitializeComponent();
        }

        private void DlgEditCommentLoad(object sender, EventArgs e)
        {
            textBoxComment.Text = comment ?? "";
            textBoxComment.SelectAll();
        }

        private void ButtonOkClick(object sender, EventArgs e)
        {
            // An empty box is stored as an empty string, not null.
            comment = textBoxComment.Text;
        }

        private void InitializeComponent()
        {
            this.textBoxComment = new TextBox();
            this.buttonOk = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            this.textBoxComment.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.textBoxComment.Location = new Point(12, 12);
            this.textBoxComment.Multiline = true;
            this.textBoxComment.ScrollBars = ScrollBars.Vertical;
            this.textBoxComment.Size = new Size(316, 90);
            this.textBoxComment.TabIndex = 0;
            this.buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOk.DialogResult = DialogResult.OK;
            this.buttonOk.Location = new Point(172, 112);
            this.buttonOk.Size = new Size(75, 23);
            this.buttonOk.TabIndex = 1;
            this.buttonOk.Text = "OK";
            this.buttonOk.Click += new EventHandler(this.ButtonOkClick);
            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(253, 112);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(340, 147);
            this.Controls.Add(this.textBoxComment);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(250, 150);
            this.Name = "DlgEditComment";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Edit Comment";
            this.Load += new EventHandler(this.DlgEditCommentLoad);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
