/*
 * Lets a user without a valid license choose between continuing the trial (Cancel) and entering a
 * license (OK), and shows the remaining trial time in its heading. The time is read from License
 * when the form loads. The picture links open buy-now, demo and web addresses through the shell.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using HistoryExplorer.Client.Logic;
using HistoryExplorer.DataHandler;

namespace HistoryExplorer.Client.Forms
{
    /// <summary>
    /// Summary description for DlgTrialVersion.
    /// </summary>
    public class DlgTrialVersion : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnLicense;
        private System.Windows.Forms.Button btnTrial;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelDaysLeft;
        private System.Windows.Forms.PictureBox pictureBuyNow;
        private System.Windows.Forms.PictureBox pictureGotoWeb;
        private System.Windows.Forms.PictureBox pictureViewDemo;
        
        public DlgTrialVersion(int daysLeft)
        {
            InitializeComponent();
        }

        private void DlgTrialVersion_Load(object sender, System.EventArgs e)
        {
            // Negative remaining time shows "expired". Otherwise whole days are shown, truncated
            // by TimeSpan.Days: 2 days 20 hours reads "2 days remaining", and anything from 0 to
            // 23 hours reads "0 days remaining".
            TimeSpan timeLeft = License.GetTrialTimeLeft();
            if( timeLeft < TimeSpan.Zero )
            {
                labelDaysLeft.Text = "Trial: expired";
            }
            else
            {
                labelDaysLeft.Text = "Trial: " + timeLeft.Days + " days remaining";
            }
        }

        /// <summary>
        /// Opens the address from Utils.GetBuyNowAddress, and the dialog stays open so the user can
        /// still pick a button.
        /// </summary>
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

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DlgTrialVersion));
            this.label1 = new System.Windows.Forms.Label();
            this.btnTrial = new System.Windows.Forms.Button();
            this.btnLicense = new System.Windows.Forms.Button();
            this.labelDaysLeft = new System.Windows.Forms.Label();
            this.pictureBuyNow = new System.Windows.Forms.PictureBox();
            this.pictureGotoWeb = new System.Windows.Forms.PictureBox();
            this.pictureViewDemo = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBuyNow)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureGotoWeb)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureViewDemo)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(13, 29);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(210, 51);
            this.label1.TabIndex = 0;
            this.label1.Text = "You have not yet entered a valid license. Do you want to enter a license number n" +
                "ow or continue using tha trial version?";
            // 
            // btnTrial
            // 
            this.btnTrial.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnTrial.Location = new System.Drawing.Point(16, 75);
            this.btnTrial.Name = "btnTrial";
            this.btnTrial.Size = new System.Drawing.Size(91, 23);
            this.btnTrial.TabIndex = 1;
            this.btnTrial.Text = "Continue Trial";
            this.btnTrial.UseVisualStyleBackColor = true;
            // 
            // btnLicense
            // 
            this.btnLicense.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnLicense.Location = new System.Drawing.Point(113, 75);
            this.btnLicense.Name = "btnLicense";
            this.btnLicense.Size = new System.Drawing.Size(91, 23);
            this.btnLicense.TabIndex = 2;
            this.btnLicense.Text = "Enter License";
            this.btnLicense.UseVisualStyleBackColor = true;
            // 
            // labelDaysLeft
            // 
            this.labelDaysLeft.AutoSize = true;
            this.labelDaysLeft.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDaysLeft.Location = new System.Drawing.Point(12, 9);
            this.labelDaysLeft.Name = "labelDaysLeft";
            this.labelDaysLeft.Size = new System.Drawing.Size(152, 14);
            this.labelDaysLeft.TabIndex = 6;
            this.labelDaysLeft.Text = "Trial: 30 days remaining";
            // 
            // pictureBuyNow
            // 
            this.pictureBuyNow.BackColor = System.Drawing.Color.Transparent;
            this.pictureBuyNow.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBuyNow.Image = ((System.Drawing.Image)(resources.GetObject("pictureBuyNow.Image")));
            this.pictureBuyNow.Location = new System.Drawing.Point(219, 17);
            this.pictureBuyNow.Name = "pictureBuyNow";
            this.pictureBuyNow.Size = new System.Drawing.Size(158, 23);
            this.pictureBuyNow.TabIndex = 8;
            this.pictureBuyNow.TabStop = false;
            this.pictureBuyNow.Click += new System.EventHandler(this.pictureBuyNow_Click);
            // 
            // pictureGotoWeb
            // 
            this.pictureGotoWeb.BackColor = System.Drawing.Color.Transparent;
            this.pictureGotoWeb.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureGotoWeb.Image = ((System.Drawing.Image)(resources.GetObject("pictureGotoWeb.Image")));
            this.pictureGotoWeb.Location = new System.Drawing.Point(219, 75);
            this.pictureGotoWeb.Name = "pictureGotoWeb";
            this.pictureGotoWeb.Size = new System.Drawing.Size(158, 23);
            this.pictureGotoWeb.TabIndex = 9;
            this.pictureGotoWeb.TabStop = false;
            this.pictureGotoWeb.Click += new System.EventHandler(this.pictureGotoWeb_Click);
            // 
            // pictureViewDemo
            // 
            this.pictureViewDemo.BackColor = System.Drawing.Color.Transparent;
            this.pictureViewDemo.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureViewDemo.Image = ((System.Drawing.Image)(resources.GetObject("pictureViewDemo.Image")));
            this.pictureViewDemo.Location = new System.Drawing.Point(219, 46);
            this.pictureViewDemo.Name = "pictureViewDemo";
            this.pictureViewDemo.Size = new System.Drawing.Size(158, 23);
            this.pictureViewDemo.TabIndex = 10;
            this.pictureViewDemo.TabStop = false;
            this.pictureViewDemo.Click += new System.EventHandler(this.pictureViewDemo_Click);
            // 
            // DlgTrialVersion
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(385, 108);
            this.Controls.Add(this.pictureViewDemo);
            this.Controls.Add(this.pictureGotoWeb);
            this.Controls.Add(this.pictureBuyNow);
            this.Controls.Add(this.labelDaysLeft);
            this.Controls.Add(this.btnLicense);
            this.Controls.Add(this.btnTrial);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgTrialVersion";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "History Explorer License";
            this.ShowIcon=false;
            this.Load += new System.EventHandler(this.DlgTrialVersion_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBuyNow)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureGotoWeb)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureViewDemo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
