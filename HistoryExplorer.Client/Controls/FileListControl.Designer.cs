namespace HistoryExplorer.Client.Controls
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    
    using Client.Logic;
    

    public partial class FileListControl : System.Windows.Forms.UserControl
    {
        private ImageList fileIcons;
        private ToolStripMenuItem deletePermenantlyToolStripMenuItem;
        private ToolStripMenuItem undeleteToolStripMenuItem;
        private ToolStripMenuItem includeFolderToHistoryExplorerToolStripMenuItem;
        private ToolStripMenuItem excludeFolderFromHistoryExplorerToolStripMenuItem;
        private ToolStripMenuItem newFolderToolStripMenuItem;
        private ToolStripMenuItem renameToolStripMenuItem;
        private ColumnHeader columnHeader1;
        private ToolStripMenuItem deleteToolStripMenuItem;
        private Panel panel1;
        private Label lblCurrentFolder;
        private ToolStripMenuItem includeFilesOfThisTypeToolStripMenuItem;
        private VScrollBar vScrollBar1;
        private ToolStripMenuItem includeFileInBackupToolStripMenuItem;
        private ToolStripMenuItem excludeAllFilesOfThisTypeToolStripMenuItem;
        private ToolStripMenuItem excludeFileFromBackupToolStripMenuItem;
        private ToolStripMenuItem exploreToolStripMenuItem;
        private ToolStripMenuItem openToolStripMenuItem;
        private ContextMenuStrip FileListMenu;
        // NOTE: The following procedure is required by the Windows Form Designer

 		#region Component Designer generated code
		
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
                if (components != null)
                {
                    components.Dispose();
                }
			}
            base.Dispose(disposing);
        }

        private IContainer components;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Utils.LogDebug("flc_0", "a");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileListControl));
            this.columnHeader1 = new ColumnHeader();
            Utils.LogDebug("flc_0", "b");
            this.fileIcons = new ImageList(this.components);
            this.vScrollBar1 = new VScrollBar();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblCurrentFolder = new System.Windows.Forms.Label();
            Utils.LogDebug("flc_0", "c");
            this.FileListMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exploreToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.includeFolderToHistoryExplorerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.excludeFolderFromHistoryExplorerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.includeFileInBackupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            Utils.LogDebug("flc_0", "d");
            this.excludeFileFromBackupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.includeFilesOfThisTypeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.excludeAllFilesOfThisTypeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            Utils.LogDebug("flc_0", "e");
            this.deletePermenantlyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.undeleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.renameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.panel1.SuspendLayout();
            this.FileListMenu.SuspendLayout();
            this.SuspendLayout();
            Utils.LogDebug("flc_0", "f");
            // 
            // columnHeader1
            // 
            this.columnHeader1.Width = 0;
            // 
            // fileIcons
            // 
            this.fileIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("fileIcons.ImageStream")));
            Utils.LogDebug("flc_0", "g");
            this.fileIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.fileIcons.Images.SetKeyName(0, "folder.ico");
            Utils.LogDebug("flc_0", "h");
            this.fileIcons.Images.SetKeyName(1, "document_plain.ico");
            this.fileIcons.Images.SetKeyName(2, "star_yellow_view.ico");
            this.fileIcons.Images.SetKeyName(3, "delete2.ico");
            this.fileIcons.Images.SetKeyName(4, "star_yellow.bmp");
            this.fileIcons.Images.SetKeyName(5, "star_red.bmp");
            this.fileIcons.Images.SetKeyName(6, "star_grey.bmp");
            this.fileIcons.Images.SetKeyName(7, "star_yellow_add.ico");
            this.fileIcons.Images.SetKeyName(8, "star_yellow_delete.ico");
            this.fileIcons.Images.SetKeyName(9, "star_yellow_new.ico");
            this.fileIcons.Images.SetKeyName(10, "star_yellow_preferences.ico");
            this.fileIcons.Images.SetKeyName(11, "view.bmp");
            // 
            // vScrollBar1
            // 
            this.vScrollBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Right)));
            Utils.LogDebug("flc_0", "i");
            this.vScrollBar1.Location = new System.Drawing.Point(236, 32);
            this.vScrollBar1.Name = "vScrollBar1";
            this.vScrollBar1.Size = new System.Drawing.Size(16, 351);
            this.vScrollBar1.TabIndex = 2;
            this.vScrollBar1.Visible = false;
            this.vScrollBar1.ValueChanged += new System.EventHandler(this.VScrollBar1ValueChanged);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            Utils.LogDebug("flc_0", "j");
            this.panel1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel1.BackgroundImage")));
            this.panel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panel1.Controls.Add(this.lblCurrentFolder);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(1, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(255, 32);
            this.panel1.TabIndex = 3;
            // 
            // lblCurrentFolder
            // 
            this.lblCurrentFolder.AutoSize = true;
            Utils.LogDebug("flc_0", "k");
            this.lblCurrentFolder.BackColor = System.Drawing.Color.Transparent;
            this.lblCurrentFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCurrentFolder.Location = new System.Drawing.Point(17, 9);
            this.lblCurrentFolder.Name = "lblCurrentFolder";
            this.lblCurrentFolder.Size = new System.Drawing.Size(0, 13);
            this.lblCurrentFolder.TabIndex = 0;
            // 
            // FileListMenu
            // 
            this.FileListMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.exploreToolStripMenuItem,
            this.includeFolderToHistoryExplorerToolStripMenuItem,
            this.excludeFolderFromHistoryExplorerToolStripMenuItem,
            this.includeFileInBackupToolStripMenuItem,
            this.excludeFileFromBackupToolStripMenuItem,
            this.includeFilesOfThisTypeToolStripMenuItem,
            this.excludeAllFilesOfThisTypeToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.deletePermenantlyToolStripMenuItem,
            this.undeleteToolStripMenuItem,
            this.renameToolStripMenuItem,
            this.newFolderToolStripMenuItem});
            this.FileListMenu.Name = "FileListMenu";
            this.FileListMenu.Size = new System.Drawing.Size(318, 290);
            Utils.LogDebug("flc_0", "l");
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.DoubleClickEnabled = true;
            this.openToolStripMenuItem.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.openToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("openToolStripMenuItem.Image")));
            this.openToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Size = new System.Drawing.Size(317, 22);
            this.openToolStripMenuItem.Text = "Open";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.OpenToolStripMenuItemClick);
            // 
            // exploreToolStripMenuItem
            // 
            this.exploreToolStripMenuItem.DoubleClickEnabled = true;
            Utils.LogDebug("flc_0", "m");
            this.exploreToolStripMenuItem.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.exploreToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("exploreToolStripMenuItem.Image")));
            this.exploreToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.exploreToolStripMenuItem.Name = "exploreToolStripMenuItem";
            this.exploreToolStripMenuItem.Size = new System.Drawing.Size(317, 22);
            this.exploreToolStripMenuItem.Text = "Explore";
            this.exploreToolStripMenuItem.Click += new System.EventHandler(this.ExploreToolStripMenuItemClick);
            // 
            // includeFolderToHistoryExplorerToolStripMenuItem
            // 
            this.includeFolderToHistoryExplorerToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("includeFolderToHistoryExplorerToolStripMenuItem.Image")));
            Utils.LogDebug("flc_0", "n");
            this.includeFolderToHistoryExplorerToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.includeFolderToHistoryExplorerToolStripMenuItem.Name = "includeFolderToHistoryExplorerToolStripMenuItem";
            this.includeFolderToHistoryExplorerToolStripMenuItem.Size = new System.Drawing.Size(317, 22);
            this.includeFolderToHistoryExplorerToolStripMenuItem.Text = "Include Folder In Backup";
            this.includeFolderToHistoryExplorerToolStripMenuItem.Click += new System.EventHandler(this.AddFolderToHistoryExplorerToolStripMenuItemClick);
            // 
            // excludeFolderFromHistoryExplorerToolStripMenuItem
            // 
            this.excludeFolderFromHistoryExplorerToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("excludeFolderFromHistoryExplorerToolStripMenuItem.Image")));
            Utils.LogDebug("flc_0", "o");
            this.excludeFolderFromHistoryExplorerToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.excludeFolderFromHistoryExplorerToolStripMenuItem.Name = "excludeFolderFromHistoryExplorerToolStripMenuItem";
            this.excludeFolderFromHistoryExplorerToolStripMenuItem.Size = new System.Drawing.Size(317, 22);
            this.excludeFolderFromHistoryExplorerToolStripMenuItem.Text = "Exclude Folder From Backup";
            this.excludeFolderFromHistoryExplorerToolStripMenuItem.Click += new System.EventHandler(this.RemoveFolderFromHistoryExplorerToolStripMenuItemClick);
            // 
            // includeFileInBackupToolStripMenuItem
            // 
            this.includeFileInBackupToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("includeFileInBackupToolStripMenuItem.Image")));
            Utils.LogDebug("flc_0", "p");
            this.includeFileInBackupToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.includeFileInBackupToolStripMenuItem.Name = "includeFileInBackupToolStripMenuItem";
            this.includeFileInBackupToolStripMenuItem.Size = new System.Drawing.Size(317, 22);
            this.includeFileInBackupToolStripMenuItem.Text = "Include File In Backup";
            this.includeFileInBackupToolStripMenuItem.Click += new System.EventHandler(this.IncludeFileInBackupToolStripMenuItemClick);
            // 
            // excludeFileFromBackupToolStripMenuItem
            // 
            this.excludeFileFromBackupToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("excludeFileFromBackupToolStripMenuItem.Image")));
            this.excludeFileFromBackupToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.excludeFileFromBackupToolStripMenuItem.Name = "excludeFileFromBackupToolStripMenuItem";
            this.excludeFileFromBackupToolStripMenuItem.Size = new System.Drawing.Size(317, 22);
            this.excludeFileFromBackupToolStripMenuItem.Text = "Exclude File From Backup";
            this.excludeFileFromBackupToolStripMenuItem.Click += new System.EventHandler(this.ExcludeFileFromBackupToolStripMenuItemClick);
            // 
            // includeFilesOfThisTypeToolStripMenuItem
            // 
            this.includeFilesOfThisTypeToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("includeFilesOfThisTypeToolStripMenuItem.Image")));
            this.includeFilesOfThisTypeToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.includeFilesOfThisTypeToolStripMenuItem.Name = "includeFilesOfThisTypeToolStripMenuItem";
            this.includeFilesOfThisTypeToolStripMenuItem.Size = new System.Drawing.Size(317, 22);
            this.includeFilesOfThisTypeToolStripMenuItem.Text = "Include Files Of This Type";
            this.includeFilesOfThisTypeToolStripMenuItem.Click += new System.EventHandler(this.IncludeFilesOfThisTypeToolStripMenuItemClick);
            // 
            // excludeAllFilesOfThisTypeToolStripMenuItem
            // 
            this.excludeAllFilesOfThisTypeToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("excludeAllFilesOfThisTypeToolStripMenuItem.Image")));
            this.excludeAllFilesOfThisTypeToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.excludeAllFilesOfThisTypeToolStripMenuItem.Name = "excludeAllFilesOfThisTypeToolStripMenuItem";
            this.excludeAllFilesOfThisTypeToolStripMenuItem.Size = new System.Drawing.Size(317, 22);
            this.excludeAllFilesOfThisTypeToolStripMenuItem.Text = "Exclude All Files Of This Type";
            this.excludeAllFilesOfThisTypeToolStripMenuItem.Click += new System.EventHandler(this.ExcludeAllFilesOfThisTypeToolStripMenuItemClick);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("deleteToolStripMenuItem.Image")));
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Size = new System.Drawing.Size(317, 22);
            this.deleteToolStripMenuItem.Text = "Delete";
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.DeleteToolStripMenuItemClick);
            // 
            // deletePermenantlyToolStripMenuItem
            // 
            this.deletePermenantlyToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("deletePermenantlyToolStripMenuItem.Image")));
            this.deletePermenantlyToolStripMenuItem.Name = "deletePermenantlyToolStripMenuItem";
            this.deletePermenantlyToolStripMenuItem.Size = new System.Drawing.Size(317, 22);
            this.deletePermenantlyToolStripMenuItem.Text = "Delete Permenantly (Delete History Information)";
            this.deletePermenantlyToolStripMenuItem.Click += new System.EventHandler(this.DeletePermenantlyToolStripMenuItemClick);
            // 
            // undeleteToolStripMenuItem
            // 
            this.undeleteToolStripMenuItem.Name = "undeleteToolStripMenuItem";
            this.undeleteToolStripMenuItem.Size = new System.Drawing.Size(317, 22);
            this.undeleteToolStripMenuItem.Text = "Undelete";
            this.undeleteToolStripMenuItem.Click += new System.EventHandler(this.UndeleteToolStripMenuItemClick);
            // 
            // renameToolStripMenuItem
            // 
            this.renameToolStripMenuItem.Name = "renameToolStripMenuItem";
            this.renameToolStripMenuItem.Size = new System.Drawing.Size(317, 22);
            this.renameToolStripMenuItem.Text = "Rename";
            this.renameToolStripMenuItem.Click += new System.EventHandler(this.RenameToolStripMenuItemClick);
            // 
            // newFolderToolStripMenuItem
            // 
            this.newFolderToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("newFolderToolStripMenuItem.Image")));
            this.newFolderToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.newFolderToolStripMenuItem.Name = "newFolderToolStripMenuItem";
            this.newFolderToolStripMenuItem.Size = new System.Drawing.Size(317, 22);
            this.newFolderToolStripMenuItem.Text = "New Folder";
            this.newFolderToolStripMenuItem.Click += new System.EventHandler(this.NewFolderToolStripMenuItemClick);
            // 
            // FileListControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            Utils.LogDebug("flc_0", "q");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.Controls.Add(this.vScrollBar1);
            this.Controls.Add(this.panel1);
            this.DoubleBuffered = true;
            Utils.LogDebug("flc_0", "r");
            this.Margin = new System.Windows.Forms.Padding(4, 3, 3, 3);
            this.Name = "FileListControl";
            this.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
            this.Size = new System.Drawing.Size(256, 387);
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.ListView1MouseDoubleClick);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.FileListControlMouseClick);
            this.Resize += new System.EventHandler(this.FileListControlResize);
            Utils.LogDebug("flc_0", "s");
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FileListControlKeyDown);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.FileListMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            Utils.LogDebug("flc_0", "t");
        }
        #endregion
    }
}
