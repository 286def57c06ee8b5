/*
 * Decides at startup whether the program may run, by combining the remaining license days with the
 * trial time and steering the user through the trial, expiry and license-entry dialogs.
 * CheckLicense is the entry point: it queries License, shows DlgTrialVersion or DlgLicenseExpire,
 * and may show this form modally to take a name and license number, re-evaluating after each step.
 * BtnOkClick stores the typed values through SetRegistryValue before asking License whether they
 * are valid, and GetUserName reads the stored name back through GetRegistryValue. Both helpers use
 * the "History Explorer" key under Software, in the local-machine hive and then the current-user
 * hive.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using HistoryExplorer.Client.Logic;
using HistoryExplorer.DataHandler;

namespace HistoryExplorer.Client.Forms
{
    /// <summary>
    /// Summary description for DlgLicense.
    /// </summary>
    public class DlgLicense : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox txtName;
        private System.Windows.Forms.TextBox txtLicense;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;


        /// <summary>
        /// Exceptions from building the controls are logged rather than thrown, so construction
        /// still returns a form object.
        /// </summary>
        public DlgLicense()
        {
            try
            {
                InitializeComponent();
            }
            catch( Exception e )			
            {
                Utils.Log( "DlgLicense", e.Message );
            }
        }

        private void BtnOkClick( object sender, System.EventArgs e )
        {
            try
            {
                // Both values are written before the validity query below, so the query runs after
                // the new name and key are stored; a failure in either hive is swallowed inside
                // SetRegistryValue.
                SetRegistryValue( "userName", txtName.Text );
                SetRegistryValue( "licenseKey", txtLicense.Text );

                // The entry is accepted when the count is above -5000, the same boundary
                // CheckLicense uses to tell a license from none.
                if( License.GetDaysLeftForCurrentLicense() > -5000 ) // valid
                {
                    // Setting DialogResult on a modal form ends ShowDialog, which is what
                    // CheckLicense waits on.
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else // license not valid
                {
                    MessageBox.Show( "The name and license don't match. \nPlease check that everything is exactly correct and try again." );
                }
            }
            catch( Exception ex )
            {
                // Errors from storing or checking are only logged; the user sees no message for
                // them.
                Utils.Log( "BtnOkClick", ex.Message );
            }
        }
        /// <summary>
        /// Get the user name
        /// </summary>
        /// <returns></returns>
        public string GetUserName()
        {
            try
            {
                // Returns "" when the name is absent from both hives or cannot be read.
                return GetRegistryValue( "userName");
            }
            catch( Exception e )
            {
                Utils.Log( "GetUserName", e.Message );
                return "";
            }
        }
        
        
        /// <summary>
        /// CheckLicense
        /// </summary>
        /// <returns></returns>
        public bool CheckLicense()
        {
            // Returns true when the program may continue and false when it should stop; every
            // false path first opens the buy-now address.
            Utils.Log( "CheckLicense", "" );

            try
            {
                int daysLeft = License.GetDaysLeftForCurrentLicense();

                // A count below -5000 means no usable license, and only then is the trial
                // consulted. If the trial has run out, daysLeft becomes -1, so control falls to
                // the expiry branch below instead of the trial branch. For example, -2 hours of
                // trial left gives daysLeft -1, and DlgLicenseExpire then shows the expired
                // wording.
                if( daysLeft < -5000 )
                {
                    TimeSpan trialDaysLeft = License.GetTrialTimeLeft();

                    if( trialDaysLeft < TimeSpan.Zero )
                    {
                        daysLeft = -1;
                    }
                }
                // Still below -5000 here only when the remaining trial time is zero or more.
                if( daysLeft < -5000 ) //license not valid
                {
                    Utils.Log( "CheckLicense - ", "CheckCurrentLicenseValid returned false" );

                    DlgTrialVersion dlg = new DlgTrialVersion(1);

                    // Anything other than OK, such as Continue Trial or closing the window, leaves
                    // the decision to the trial check.
                    if(dlg.ShowDialog()!= DialogResult.OK)
                    {
                        Utils.Log( "CheckLicense", "ShowDialog returned not OK" );

                        // CheckTrialValid is asked separately from GetTrialTimeLeft above; false
                        // stops the program after the user is sent to the buy-now page.
                        if( !License.CheckTrialValid() )
                        {
                            Utils.Log( "CheckLicense", "CheckTrialValid returned false" );
                            MessageBox.Show("Your evaluation period has expired. \nPlease purchase a valid license.", "Trial version");
                            Utils.OpenWithShell(Utils.GetBuyNowAddress());
                            return false;
                        }
                        else
                            return true;
                    }

                    // they want to enter a license
                    if(this.ShowDialog() != DialogResult.OK)
                    {
                        // Cancelling license entry restarts the whole check, so the user is
                        // offered the trial dialog again; each cancel adds one recursion level.
                        return CheckLicense();
                    }
                
                    // After license entry closes with OK, the count is queried once more, and here
                    // any negative value ends the run.
                    if( License.GetDaysLeftForCurrentLicense() < 0 ) //not valid
                    {
                        Utils.Log( "CheckLicense", "CheckCurrentLicenseValid returned false" );
                        MessageBox.Show("Your license is not valid. \nPlease purchase a valid license.", "License");
                        Utils.OpenWithShell(Utils.GetBuyNowAddress());
                        return false;
                    }
                    // else valid license
                
                }
                else if( daysLeft < 10 )
                {
                    // Reached for counts below 10, including the -1 set above for an expired
                    // trial. For example, 7 shows "expire in 7 days", while -1 shows the expired
                    // wording.
                    DlgLicenseExpire dlg = new DlgLicenseExpire(daysLeft);
                    
                    // OK comes from Enter New License; Continue or Exit return Cancel and go
                    // straight to the check below.
                    if(dlg.ShowDialog()== DialogResult.OK)
                    {
                        // they want to enter a license
                        if(this.ShowDialog() != DialogResult.OK)
                        {
                            // The same restart as in the trial branch happens when license entry
                            // is cancelled.
                            return CheckLicense();
                        }
                    }
                    // A license with 0 to 9 days left still passes. Only negative counts open the
                    // buy-now page and return false, and they do so without a message box.
                    if( License.GetDaysLeftForCurrentLicense() < 0 ) //not valid
                    {
                        Utils.OpenWithShell(Utils.GetBuyNowAddress());
                        return false;
                    }
                }


                // Counts of 10 or more skip both branches and return here without any dialog.
                return true;
            }
            catch( Exception e )
            {
                // Any exception while checking is treated as an invalid license.
                Utils.Log( "CheckLicense:", e.Message );
                MessageBox.Show("Your license is not valid. \nPlease purchase a valid license,", "License");

                Utils.OpenWithShell(Utils.GetBuyNowAddress());
                return false;
            }
        }
        
        /// <summary>
        /// Returns internal license value if found.
        /// </summary>
        private static string GetRegistryValue( string key )
        {
            try
            {
                // The local-machine hive is read first, so a value there wins over one under the
                // current user.
                RegistryKey localMachine = Registry.LocalMachine;
                // Software is opened for writing, and CreateSubKey creates "History Explorer" when
                // it is missing, so even a read can create the key. Any exception here is
                // swallowed and the current-user hive is tried next.
                localMachine = localMachine.OpenSubKey( "Software", true );
                localMachine = localMachine.CreateSubKey( "History Explorer" );
                object value = localMachine.GetValue( key );
                if(value != null) return value.ToString();
            }
            catch{}

            try
            {
                RegistryKey currentUser = Registry.CurrentUser;
                currentUser = currentUser.OpenSubKey( "Software", true );
                currentUser = currentUser.CreateSubKey( "History Explorer" );
                object value = currentUser.GetValue( key );
                if(value != null) return value.ToString();
            }
            catch{}
            
            // Empty string when the value is absent or unreadable in both hives.
            return "";
        }
        
        /// <summary>
        /// Store license key.
        /// </summary>
        /// <param name="sValue"></param>
        private void SetRegistryValue( string key, string sValue )
        {
            try
            {
                // Writes to both hives independently: a failure in the local-machine write does
                // not stop the current-user write.
                RegistryKey localMachine = Registry.LocalMachine;
                localMachine = localMachine.OpenSubKey( "Software", true );
                localMachine = localMachine.CreateSubKey( "History Explorer" );
                localMachine.SetValue( key, sValue );
            }
            catch{}

            try
            {
                RegistryKey currentUser = Registry.CurrentUser;
                currentUser = currentUser.OpenSubKey( "Software", true );
                currentUser = currentUser.CreateSubKey( "History Explorer" );
                currentUser.SetValue( key, sValue );
            }
            catch{}
        }
        
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if( components != null )
                    components.Dispose();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DlgLicense));
            this.btnOK = new System.Windows.Forms.Button();
            this.txtName = new System.Windows.Forms.TextBox();
            this.txtLicense = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(158, 97);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size( 75, 23 );
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.BtnOkClick);
            // 
            // txtName
            // 
            this.txtName.Location = new System.Drawing.Point(106, 45);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size( 208, 20 );
            this.txtName.TabIndex = 0;
            // 
            // txtLicense
            // 
            this.txtLicense.Location = new System.Drawing.Point(106, 71);
            this.txtLicense.Name = "txtLicense";
            this.txtLicense.Size = new System.Drawing.Size( 208, 20 );
            this.txtLicense.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 48);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size( 46, 23 );
            this.label1.TabIndex = 3;
            this.label1.Text = "Name:";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(12, 74);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size( 90, 23 );
            this.label2.TabIndex = 4;
            this.label2.Text = "License number:";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(239, 97);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size( 75, 23 );
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(13, 13);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size( 301, 29 );
            this.label3.TabIndex = 6;
            this.label3.Text = "Please fill in the details exactly as the license information was given to you.";
            // 
            // DlgLicense
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(330, 135);
            this.Controls.Add( this.label3 );
            this.Controls.Add( this.btnCancel );
            this.Controls.Add( this.label2 );
            this.Controls.Add( this.label1 );
            this.Controls.Add(this.txtLicense);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgLicense";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "History Explorer License";
            this.ResumeLayout( false );
            this.PerformLayout();
        }
        #endregion
    }
}
