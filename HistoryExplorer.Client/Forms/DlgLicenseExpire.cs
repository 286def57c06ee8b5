/*
 * Tells the user that a license is about to expire or has expired, using the day count passed to
 * the constructor. Enter New License returns OK and Continue/Exit returns Cancel. The count is
 * kept in a field so the Load handler can rewrite the heading when the form opens, and the picture
 * handlers open addresses taken from Utils in the system shell.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using HistoryExplorer.Client.Logic;
using HistoryExplorer.DataHandler;

namespace HistoryExplorer.Client.Forms
{
    /// <summary>
    /// Summary description for DlgLicenseExpire.
    /// </summary>
    public class DlgLicenseExpire : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnLicense;
        private System.Windows.Forms.Button btnTrial;
        private System.Windows.Forms.Label labelWillExpire;
        private System.Windows.Forms.Label labelDaysLeft;
        private System.Windows.Forms.PictureBox pictureBuyNow;
        private System.Windows.Forms.PictureBox get30daysfree;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        /// <summary>
        /// Day count from the caller; a negative value means expired.
        /// </summary>
        private int daysLeft;
        
        /// <param name="daysLeft"></param>
        public DlgLicenseExpire(int daysLeft)
        {
            // Stored for DlgLicenseExpire_Load, which reads it when the form is shown.
            this.daysLeft = daysLeft;
            InitializeComponent();
        }


        /// <summary>
        /// Makes the first time execution.
        /// </summary>
        private void DlgLicenseExpire_Load(object sender, System.EventArgs e)
        {
            // For example, -1 shows "Your license has Expired", hides the "will soon expire" line
            // and renames the Cancel button to Exit, which still returns Cancel. A count of 5
            // shows "Your license will expire in 5 days."
            if( daysLeft < 0 ) //expired
            {
                labelDaysLeft.Text = "Your license has Expired";
                labelWillExpire.Visible = false;
                btnTrial.Text = "E&xit";
            }
            else
            {
                labelDaysLeft.Text = "Your license will expire in " + daysLeft + " days.";
            }
        }
        private void pictureBuyNow_Click(object sender, System.EventArgs e)
        {
            Utils.OpenWithShell(Utils.GetBuyNowAddress());
        }

        private void pictureViewDemo_Click(object sender, System.EventArgs e)
        {
            Utils.OpenWithShell(Utils.GetViewDemoAddress());
        }

        private void pictureGotoWeb_Click(object sender, System.EventArgs e)
        {
            Utils.OpenWithShell(Utils.GetVisitWebAddress());
        }

        /// <summary>
        /// Click on picture to get an extension.
        /// </summary>
        private void get30daysfree_Click(object sender, System.EventArgs e)
        {
            // Opens the address from Utils.Get30DaysFree in the shell, and the dialog stays open.
            Utils.OpenWithShell(Utils.Get30DaysFree());
        }


        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DlgLicenseExpire));
            this.labelWillExpire = new System.Windows.Forms.Label();
            this.btnTrial = new System.Windows.Forms.Button();
            this.btnLicense = new System.Windows.Forms.Button();
            this.labelDaysLeft = new System.Windows.Forms.Label();
            this.pictureBuyNow = new System.Windows.Forms.PictureBox();
            this.get30daysfree = new System.Windows.Forms.PictureBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBuyNow)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.get30daysfree)).BeginInit();
            this.SuspendLayout();
            // 
            // labelWillExpire
            // 
            this.labelWillExpire.Location = new System.Drawing.Point(13, 28);
            this.labelWillExpire.Name = "labelWillExpire";
            this.labelWillExpire.Size = new System.Drawing.Size(239, 12);
            this.labelWillExpire.TabIndex = 0;
            this.labelWillExpire.Text = "Your license will soon expire. ";
            // 
            // btnTrial
            // 
            this.btnTrial.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnTrial.Location = new System.Drawing.Point(131, 126);
            this.btnTrial.Name = "btnTrial";
            this.btnTrial.Size = new System.Drawing.Size(91, 23);
            this.btnTrial.TabIndex = 1;
            this.btnTrial.Text = "Continue";
            this.btnTrial.UseVisualStyleBackColor = true;
            // 
            // btnLicense
            // 
            this.btnLicense.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnLicense.Location = new System.Drawing.Point(15, 126);
            this.btnLicense.Name = "btnLicense";
            this.btnLicense.Size = new System.Drawing.Size(110, 23);
            this.btnLicense.TabIndex = 2;
            this.btnLicense.Text = "Enter New License";
            this.btnLicense.UseVisualStyleBackColor = true;
            // 
            // labelDaysLeft
            // 
            this.labelDaysLeft.AutoSize = true;
            this.labelDaysLeft.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDaysLeft.Location = new System.Drawing.Point(12, 9);
            this.labelDaysLeft.Name = "labelDaysLeft";
            this.labelDaysLeft.Size = new System.Drawing.Size(215, 14);
            this.labelDaysLeft.TabIndex = 6;
            this.labelDaysLeft.Text = "Your license will expire in 10 days.";
            // 
            // pictureBuyNow
            // 
            this.pictureBuyNow.BackColor = System.Drawing.Color.Transparent;
            this.pictureBuyNow.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBuyNow.Image = ((System.Drawing.Image)(resources.GetObject("pictureBuyNow.Image")));
            this.pictureBuyNow.Location = new System.Drawing.Point(15, 57);
            this.pictureBuyNow.Name = "pictureBuyNow";
            this.pictureBuyNow.Size = new System.Drawing.Size(158, 23);
            this.pictureBuyNow.TabIndex = 8;
            this.pictureBuyNow.TabStop = false;
            this.pictureBuyNow.Click += new System.EventHandler(this.pictureBuyNow_Click);
            // 
            // get30daysfree
            // 
            this.get30daysfree.BackColor = System.Drawing.Color.Transparent;
            this.get30daysfree.Cursor = System.Windows.Forms.Cursors.Hand;
            this.get30daysfree.Image = ((System.Drawing.Image)(resources.GetObject("get30daysfree.Image")));
            this.get30daysfree.Location = new System.Drawing.Point(16, 97);
            this.get30daysfree.Name = "get30daysfree";
            this.get30daysfree.Size = new System.Drawing.Size(158, 23);
            this.get30daysfree.TabIndex = 9;
            this.get30daysfree.TabStop = false;
            this.get30daysfree.Click += new System.EventHandler(this.get30daysfree_Click);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(12, 82);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(210, 16);
            this.label2.TabIndex = 10;
            this.label2.Text = "Or get a 30 day free extension.";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(12, 40);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(239, 17);
            this.label3.TabIndex = 11;
            this.label3.Text = "Please purchase a new license from Calbevio. ";
            // 
            // DlgLicenseExpire
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(243, 155);
            this.Controls.Add(this.get30daysfree);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnLicense);
            this.Controls.Add(this.pictureBuyNow);
            this.Controls.Add(this.labelDaysLeft);
            this.Controls.Add(this.btnTrial);
            this.Controls.Add(this.labelWillExpire);
            this.Controls.Add(this.label3);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgLicenseExpire";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "History Explorer License";
            this.ShowIcon=false;
            this.Load += new System.EventHandler(this.DlgLicenseExpire_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBuyNow)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.get30daysfree)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

    }
}
