/*
 * A WinForms panel that draws a timeline of blobs over shaded section bands into a back buffer,
 * then copies that buffer to the screen. Callers fill it through AddSection and AddBlob; only the
 * call flagged as last in a batch sets the dirty flag, so the batch is painted once. Mouse
 * handlers hit-test blobs and update the marked and selected lists held on Utils.mainForm, and
 * queue changed blobs in mDirtyBlobsList. OnPaintBackground consumes the dirty flags and that list
 * and resets them after each paint. Scroll animates a horizontal offset through repeated
 * refreshes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using HistoryExplorer.Client.Model;
using HistoryExplorer.Client.Logic;

namespace HistoryExplorer.Client.Controls
{
    public class DoubleBufferedPanel : Panel
    {
		#region Members
		private const BufferedGraphics NO_MANAGED_BACK_BUFFER = null;
        /// <summary>
        /// The application's shared buffered-graphics context, from which the back buffer is
        /// allocated.
        /// </summary>
        private BufferedGraphicsContext GraphicManager;

        //***********************************************************************
        // Keeps the reference of the buffer that we will use to do the drawing
        //***********************************************************************
        private BufferedGraphics ManagedBackBuffer;
        
        /// <summary>
        /// X of the vertical line; DrawLine draws nothing for values of 0 or below, so -1 means no
        /// line.
        /// </summary>
        int linePos;
        /// <summary>
        /// Blobs at least 2 px wide; only these are hit-tested and get labels.
        /// </summary>
        List<Blob> mBlobs;
		/// <summary>
		/// Blobs to redraw on the next paint; duplicates are allowed and only cause a blob to be
		/// drawn twice.
		/// </summary>
		List<Blob> mDirtyBlobsList;
		/// <summary>
		/// Blobs under 2 px wide, drawn as a fixed black/red/black stripe.
		/// </summary>
		List<Blob> mSlimBlobs;
		List<Blob> mNewBlobs;
        /// <summary>
        /// Sections with odd order are stored here and never drawn; those with even order go to
        /// mOddSections, which alone get the gray fill.
        /// </summary>
        List<Rectangle> mEvenSections;
        List<Rectangle> mOddSections;
		Brush brush230 = new SolidBrush(Color.FromArgb(230, 230, 230));

		/// <summary>
		/// Starts true so the first paint clears the buffer and draws the sections.
		/// </summary>
		bool mDirtySections = true;
		/// <summary>
		/// Horizontal shift added to blob positions when drawing, set during Scroll; hit-testing
		/// ignores it.
		/// </summary>
		int mBlobOffset;
		bool mDirtyBlobs;
		bool mDirtyLine;
		bool mStopRepaint;
		public int posXForLastMouseClick;
		PictureBox pictureBoxNew;
		Image newImage;
		/// <summary>
		/// Re-entrancy guards: UpdateSelectedFiles calls UpdateMarkedFiles, and each may be reached
		/// again through Utils.mainForm.
		/// </summary>
		bool inUpdateSelectedFiles;
		bool inUpdateMarkedFiles;
		public bool mRepaintAllBlobs;
		/// <summary>
		/// 0 when idle, otherwise the sign of the scroll; labels are drawn only while it is 0.
		/// </summary>
		int mScrollDirection;
		/// <summary>
		/// Last position passed to SetLinePos, kept after linePos is reset, for SelectAllongLine.
		/// </summary>
		int lastLinePos;
		#endregion

		#region Construction/Destruction
		public DoubleBufferedPanel()
        {
            this.SuspendLayout();
            this.Name = "DoubleBufferedControl";
            this.Resize += new System.EventHandler(DoubleBufferedControlResize);
            this.ResumeLayout(false);

            Application.ApplicationExit += new EventHandler(MemoryCleanup);

            //******************************************************************
            // Enable the double buffer
            //******************************************************************
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);

            //******************************************************************
            // Get the reference to the BufferedGraphicsContext
            //******************************************************************
            GraphicManager = BufferedGraphicsManager.Current;
            // The context only allocates buffers up to MaximumBuffer, so it is set one pixel
            // larger than the control.
            GraphicManager.MaximumBuffer = new Size(this.Width + 1, this.Height + 1);
            ManagedBackBuffer = GraphicManager.Allocate(this.CreateGraphics(),
        this.ClientRectangle);

            mBlobs = new List<Blob>();
			mDirtyBlobsList = new List<Blob>();
			mSlimBlobs = new List<Blob>();
			mNewBlobs = new List<Blob>();
            mEvenSections = new List<Rectangle>();
            mOddSections = new List<Rectangle>();
			Utils.doubleBufferedPanel = this;
			InitializeComponent();
			// Read after InitializeComponent, which creates pictureBoxNew; the image marks new
			// blobs in DrawBlobs.
			newImage = pictureBoxNew.Image;
		}

		/// <summary>
		/// Runs on ApplicationExit and releases the back buffer.
		/// </summary>
		private void MemoryCleanup(object sender, EventArgs e)
        {
            //************************************************************
            // Here we disposed some objects that we didn't explicitly ask
            // for the memory. That is because if does not matter if we
            // dispose several times
            //************************************************************
            if (ManagedBackBuffer != null)
            {
                ManagedBackBuffer.Dispose();
            }
        }
		#endregion

		#region Draw
		/// <summary>
		/// All drawing happens here. Sections and blobs go into the back buffer, the buffer is
		/// rendered, and the line is drawn straight onto the screen afterwards, so it never lands
		/// in the buffer. Clearing the buffer erases every blob, so after a section redraw only
		/// blobs in mDirtyBlobsList, or all of mBlobs when mRepaintAllBlobs is set, reappear.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pe)
        {
			// While repainting is stopped, sections are left as they are but dirty blobs are still
			// drawn.
			if (mStopRepaint)
			{
				mDirtySections = false;
			}

			if (mDirtySections)
			{
				ManagedBackBuffer.Graphics.Clear(Color.White);
				DrawSections(ManagedBackBuffer.Graphics);
			}

			if (mDirtySections || mDirtyBlobs)
			{
				DrawBlobs(ManagedBackBuffer.Graphics);
			}

			ManagedBackBuffer.Render(pe.Graphics);

			// Every paint re-renders the buffer over the screen, so a paint with none of these
			// flags set removes the line.
			if (mDirtySections || mDirtyBlobs || mDirtyLine)
			{
				DrawLine(pe.Graphics);
			}

			// Resetting here means each change is drawn once; a blob queued after this point waits
			// for the next paint.
			mDirtySections = false;
			mDirtyBlobs = false;
			mDirtyBlobsList.Clear();
			mDirtyLine = false;
		}

		protected override void OnMouseLeave(EventArgs e)
        {
            ClearAllMarked();
			Utils.mainForm.UpdateMarkedFiles();
		}

		[EditorBrowsable]
        protected override void OnKeyDown(KeyEventArgs e)
        {
			base.OnKeyDown(e);
        }


		/// <summary>
		/// Sets blob.selected to match Utils.mainForm.selectedFileEvents, comparing version,
		/// display name and start date rather than object identity. Changed blobs are queued. The
		/// nested UpdateMarkedFiles call does not refresh because inUpdateSelectedFiles is set, so
		/// this method refreshes only when refresh is true.
		/// </summary>
		public void UpdateSelectedFiles(bool refresh)
		{
			if (inUpdateSelectedFiles || inUpdateMarkedFiles)
			{
				return; // there is a refresh coming, no use to refresh now
			}
			inUpdateSelectedFiles = true;
			foreach (Blob blob in mBlobs)
			{
				bool toSelect = false;
				foreach (FileState fileEvent in Utils.mainForm.selectedFileEvents)
				{
					if (fileEvent.mVersion == blob.fileState.mVersion
						&& fileEvent.mFileWrapper.DisplayName() == blob.fileState.mFileWrapper.DisplayName()
						&& fileEvent.mStartDate == blob.fileState.mStartDate)
					{
						if (!blob.selected)
						{
							blob.selected = true;
							mDirtyBlobs = true;
							mDirtyBlobsList.Add(blob);
						}
						toSelect = true;
						break;
					}
				}
				if (!toSelect)
				{
					if (blob.selected)
					{
						blob.selected = false;
						mDirtyBlobs = true;
						mDirtyBlobsList.Add(blob);
					}
				}
			}
			UpdateMarkedFiles();
			if (mDirtyBlobs)
			{
				if (refresh)
				{
					Refresh();
				}
			}
			inUpdateSelectedFiles = false;
		}

		/// <summary>
		/// Sets blob.marked to match Utils.mainForm.markedFileEvents, using List.Contains on the
		/// file state, then refreshes unless called from UpdateSelectedFiles.
		/// </summary>
		public void UpdateMarkedFiles()
		{
			if (inUpdateMarkedFiles)
			{
				return; // there is a refresh coming, no use to refresh now
			}
			inUpdateMarkedFiles = true;
			foreach (Blob blob in mBlobs)
			{
				if (Utils.mainForm.markedFileEvents.Contains(blob.fileState))
				{
					if (!blob.marked)
					{
						blob.marked = true;
						mDirtyBlobs = true;
						mDirtyBlobsList.Add(blob);
					}
				}
				else
				{
					if (blob.marked)
					{
						blob.marked = false;
						mDirtyBlobs = true;
						mDirtyBlobsList.Add(blob);
					}
				}
			}
			if (mDirtyBlobs)
			{
				if (!inUpdateSelectedFiles)
				{
					Refresh();
				}
			}
			inUpdateMarkedFiles = false;
		}

		void ClearAllMarked()
		{
			Utils.mainForm.markedFileEvents.Clear();
		}

		/// <summary>
		/// Queues the selected blobs and empties the shared list. blob.selected stays set until
		/// UpdateSelectedFiles runs. mDirtyBlobs is set only if something was selected.
		/// </summary>
		public void ClearAllSelection()
		{
			if (Utils.mainForm.selectedFileEvents.Count > 0)
			{
				foreach (Blob blob in mBlobs)
				{
					if (Utils.mainForm.selectedFileEvents.Contains(blob.fileState))
					{
						mDirtyBlobsList.Add(blob);
					}
				}
				Utils.mainForm.selectedFileEvents.Clear();
				mDirtyBlobs = true;
			}
		}

		/// <summary>
		/// Marks the blob under the pointer and unmarks the others. MarkBlob only edits
		/// Utils.mainForm's list; blob.marked is updated when the form calls back into
		/// UpdateMarkedFiles.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs pe)
        {
            Focus();
			Utils.timeLineControl.UpdateX(pe.X);

			foreach (Blob blob in mBlobs)
			{
				if (pe.X >= blob.bounds.Left && pe.X < blob.bounds.Right && pe.Y >= blob.bounds.Top && pe.Y < blob.bounds.Bottom)
				{
					MarkBlob(blob, true);
				}
				else
				{
					MarkBlob(blob, false);
				}
			}
			if (mDirtyBlobs)
			{
				Utils.mainForm.UpdateMarkedFiles();
			}
        }

		/// <summary>
		/// Returns the first blob in mBlobs whose bounds hold the point, with right and bottom
		/// edges excluded, or null. Slim blobs can never be hit.
		/// </summary>
		protected Blob GetBlobAtPoint(int x, int y)
        {
			foreach (Blob blob in mBlobs)
			{
				if (x >= blob.bounds.Left && x < blob.bounds.Right
					&& y >= blob.bounds.Top && y < blob.bounds.Bottom)
				{
					return blob;
				}
			}
			return null;
		}

		/// <summary>
		/// A left click, or a right click off any selected blob, replaces the selection.
		/// ModifierKeys is compared for equality, so Control or Shift held alone adds to it, but
		/// Control+Shift together still clears it. A right click on a selected blob keeps the
		/// selection for the menu.
		/// </summary>
		protected override void OnMouseClick(MouseEventArgs me)
        {
			posXForLastMouseClick = me.X;

			if (me.Button == MouseButtons.Right || me.Button == MouseButtons.Left)
			{
				Blob blob = GetBlobAtPoint(me.X, me.Y);
				if (me.Button == MouseButtons.Left || blob == null || !blob.selected)
				{
					if (ModifierKeys != System.Windows.Forms.Keys.Control && ModifierKeys != System.Windows.Forms.Keys.Shift)
					{
						ClearAllSelection();
					}

					if (blob != null)
					{
						SelectBlob(blob, true);
						MarkBlob(blob, true);
					}

					if (mDirtyBlobs)
					{
						Utils.mainForm.UpdateSelectedFiles();
					}
				}

				if (me.Button == MouseButtons.Right)
				{
					Utils.timeLineControl.ShowMenu(this, me.X, me.Y);
				}
			}
		}

		/// <summary>
		/// Double-click selects only the blob under the pointer and opens its file; clicking empty
		/// space just clears the selection.
		/// </summary>
		[EditorBrowsable]
        protected override void OnMouseDoubleClick(MouseEventArgs me)
        {
			FileState fileState = null;
			Blob blob = GetBlobAtPoint(me.X, me.Y);
			ClearAllSelection();
			if (blob != null)
			{
				SelectBlob(blob, true);
				MarkBlob(blob, true);
				fileState = blob.fileState;
				if (mDirtyBlobs)
				{
					Utils.mainForm.UpdateSelectedFiles();
				}
				Utils.timeLineControl.ShowFile(fileState);
			}
		}

		/// <summary>
		/// Changes only Utils.mainForm's list; blob.selected follows when UpdateSelectedFiles runs.
		/// </summary>
		void SelectBlob(Blob blob, bool select)
		{
			if (select)
			{
				Utils.mainForm.AddSelectedFileState(blob.fileState);
			}
			else
			{
				Utils.mainForm.selectedFileEvents.Remove(blob.fileState);
			}
			mDirtyBlobs = true;
			mDirtyBlobsList.Add(blob);
		}

		/// <summary>
		/// Does nothing when the blob's flag already equals mark. Marking clears the marked list
		/// first, so at most one file is marked this way.
		/// </summary>
		void MarkBlob(Blob blob, bool mark)
		{
			if (blob.marked != mark)
			{
				if (mark)
				{
                    Utils.mainForm.markedFileEvents.Clear();
                    Utils.mainForm.AddMarkedFileState(blob.fileState);
				}
				else
				{
					Utils.mainForm.markedFileEvents.Remove(blob.fileState);
				}
				mDirtyBlobs = true;
				mDirtyBlobsList.Add(blob);
			}
		}

		/// <summary>
		/// Replaces the selection with every blob whose horizontal span contains lastLinePos.
		/// </summary>
		public void SelectAllongLine()
		{
			ClearAllMarked();
			ClearAllSelection();
			foreach (Blob blob in mBlobs)
			{
				if (lastLinePos >= blob.bounds.Left && lastLinePos < blob.bounds.Right)
				{
					SelectBlob(blob, true);
				}
			}
			UpdateSelectedFiles(true);
		}
		#endregion

		public void StopRepaint()
		{
			mStopRepaint = true;
		}

		public void ResumeRepaint()
		{
			mStopRepaint = false;
		}

		/// <summary>
		/// Clears blobs and sections; EmptyBlobs keeps the sections.
		/// </summary>
		public void Empty()
		{
			mBlobs.Clear();
			mDirtyBlobsList.Clear();
			mSlimBlobs.Clear();
			mNewBlobs.Clear();
			mOddSections.Clear();
			mEvenSections.Clear();
		}

		public void EmptyBlobs()
		{
			mBlobs.Clear();
			mSlimBlobs.Clear();
			mNewBlobs.Clear();
		}

		/// <summary>
		/// Example: a 1 px blob flagged last is widened to 4 px and goes to mBlobs; the same blob
		/// not flagged last goes to mSlimBlobs. New blobs under 12 px also get the marker image.
		/// mDirtyBlobs follows isLastBlob, so a later non-last add resets it to false.
		/// </summary>
		public void AddBlob(Blob blob, bool isLastBlob, bool isNew)
		{
			if (isNew && blob.bounds.Width < 12)
			{
				mNewBlobs.Add(blob);
			}
			if (isLastBlob && blob.bounds.Width < 4)
			{
				blob.bounds.Width = 4;
			}
			if (blob.bounds.Width < 2)
			{
				mSlimBlobs.Add(blob);
			}
			else
			{
				mBlobs.Add(blob);
			}
			mDirtyBlobsList.Add(blob);
			mDirtyBlobs = isLastBlob;
		}

		/// <summary>
		/// Width counts both edges: left 10, right 19 gives 10 px. The height is taken at call
		/// time, so a later resize leaves stored sections unchanged.
		/// </summary>
		public void AddSection(int order, int left, int right, bool isLastSection)
        {
            if (Utils.IsOdd(order))
            {
                mEvenSections.Add(new Rectangle(left, 0, right - left + 1, Height));
            }
            else
            {
                mOddSections.Add(new Rectangle(left, 0, right - left + 1, Height));
            }
			mDirtySections = isLastSection;
		}

		#region Private Helper Methods
		void DrawLine(Graphics g)
        {
			if (linePos > 0)
			{
				g.DrawLine(Pens.DarkGray, linePos, 0, linePos, Height);
			}
		}

        void DrawSections(Graphics g)
        {
            foreach (Rectangle r in mOddSections)
            {
                g.FillRectangle(brush230, r);
            }
		}

		/// <summary>
		/// Each rectangle is shrunk by 1 px to leave a gap. The label tries the long form, then
		/// falls back to the bare version number. Example: left 50, width 61 becomes 60 after the
		/// shrink, so right 110 and widthAvail 55. If " Version 3 " measures over 55, " 3 " is
		/// tried instead.
		/// </summary>
		void DrawBlobs(Graphics g)
		{
			if (mRepaintAllBlobs)
			{
				mDirtyBlobsList.Clear();
				mDirtyBlobsList.AddRange(mBlobs);
			}
			foreach (Blob blob in mDirtyBlobsList)
			{
				Rectangle bounds = blob.bounds;
				bounds.X = bounds.Left + mBlobOffset;
				bounds.Width -= 1;
				bounds.Height -= 1;
				g.FillRectangle(blob.GetBrush(), bounds);
				if (mScrollDirection == 0)
				{
					int widthAvail;
					int left = Math.Max(bounds.Left, 3);
					int right = Math.Min(bounds.Right, Width - 3);
					widthAvail = right - left - 5;
					string s = " Version " + blob.fileState.mVersion + " ";
					// Runs once; the break at the end always leaves.
					for (; ; )
					{
						if (blob.fileState.mEventType == EventType.Deleted)
						{
							s = "Deleted";
						}
						else if (!blob.fileState.mHasEndDate)
						{
							s = " Version " + blob.fileState.mVersion + " (Current version) ";
						}
						Font f = SystemFonts.DefaultFont;
						SizeF letterSize = g.MeasureString(s, f);
						int width = Convert.ToInt32(letterSize.Width);
						if (width > widthAvail)
						{
							if (blob.fileState.mEventType == EventType.Deleted)
							{
								s = "";
							}
							else
							{
								s = " " + blob.fileState.mVersion + " ";
							}
							width = Convert.ToInt32(g.MeasureString(s, f).Width);
						}
						// Strictly less, so when even the short form is too wide no label is
						// drawn.
						if (width < widthAvail)
						{
							Rectangle rct = bounds;
							width += 2;
							rct.X = left + (right - left) / 2 - width / 2;
							rct.Width = width;
							rct.Y += 1;
							g.DrawString(s, f, Brushes.White, rct.X, rct.Y);
						}
						break;
					}
				}
			}
			// The marker sits 3 px right of the blob, with white made transparent by the color
			// key.
			foreach (Blob b in mNewBlobs)
			{
				Rectangle bounds = b.bounds;
				bounds.X = bounds.Right + mBlobOffset + 3;
				bounds.Width = newImage.Width;
				bounds.Height = newImage.Height;
				using (ImageAttributes imgAttr = new ImageAttributes())
				{
					imgAttr.SetColorKey(Color.White, Color.White);
					g.DrawImage(newImage, bounds, 0, 0, newImage.Width, newImage.Height, GraphicsUnit.Pixel, imgAttr);
				}
			}
			// Draws a 1 px stripe 16 px tall: 5 black, 6 red, 5 black, whatever the blob's height.
			foreach (Blob b in mSlimBlobs)
			{
				Rectangle bounds = b.bounds;
				bounds.X = bounds.Left + mBlobOffset;
				bounds.Height -= 1;
				g.FillRectangle(Brushes.Black, bounds.X, bounds.Top, 1, 5);
				g.FillRectangle(Brushes.Red, bounds.X, bounds.Top + 5, 1, 6);
				g.FillRectangle(Brushes.Black, bounds.X, bounds.Top + 11, 1, 5);
			}
			// While scrolling, a bar marks the parent's edge shifted by the current offset.
			if (mScrollDirection < 0)
			{
				DrawScrollLine(g, Parent.Left + mBlobOffset);
			}
			else if (mScrollDirection > 0)
			{
				DrawScrollLine(g, Parent.Right + mBlobOffset);
			}
		}

		private void DrawScrollLine(Graphics g, int pos)
		{
			g.FillRectangle(Brushes.LightSteelBlue, pos - 5, 0, 2, Height);
			g.FillRectangle(Brushes.SteelBlue, pos - 3, 0, 6, Height);
			g.FillRectangle(Brushes.LightSteelBlue, pos + 3, 0, 2, Height);
		}

		/// <summary>
		/// Moves in steps of a tenth of distance, capped at distance. Example: distance 25,
		/// direction 1 gives offsets 2, 5, 7, 10, 12, 15, 17, 20, 22, 25, which is 10 frames. A
		/// distance of 0 gives no frames.
		/// </summary>
		public void Scroll(int distance, int direction)
		{
			mScrollDirection = direction;
			double interval = distance / 10.0;
			int offset = 0;
			for (double i = 1; i <= 11 && Math.Abs(offset) < distance; i += 1)
			{
				offset = direction * Math.Min((int)(interval * i), distance);
				SetBlobOffset(-offset);
				Refresh();
			}
			// One last refresh redraws sections and labels at the final offset; the offset goes
			// back to 0 only afterwards, so the next paint uses the blobs' own bounds.
			mScrollDirection = 0;
			mDirtySections = true;
			Refresh();
			SetBlobOffset(0);
		}

		/// <summary>
		/// Sets both flags so the next paint redraws sections and blobs at the new offset.
		/// </summary>
		public void SetBlobOffset(int blobOffset)
		{
			mBlobOffset = blobOffset;
            mDirtySections = true;
			mDirtyBlobs = true;
		}

		/// <summary>
		/// The back buffer is reallocated at the new client size, and the old one is released.
		/// MaximumBuffer is set one pixel larger so the context can allocate a buffer of that size.
		/// </summary>
		private void DoubleBufferedControlResize(object sender, EventArgs e)
        {
            GraphicManager.MaximumBuffer = new Size(Width + 1, Height + 1);
            if (ManagedBackBuffer != null)
                ManagedBackBuffer.Dispose();
            // OnPaint renders to its own Graphics, so this one is needed only to allocate
            using (Graphics g = CreateGraphics())
                ManagedBackBuffer = GraphicManager.Allocate(g, ClientRectangle);
        }

		/// <summary>
		/// The line is drawn once at pos during this Refresh. linePos is then reset to -1, so later
		/// repaints leave the line out unless it is set again. lastLinePos keeps the position for
		/// SelectAllongLine.
		/// </summary>
		public void SetLinePos(int pos)
		{
			linePos = pos;
			lastLinePos = linePos;
			mDirtyLine = true;
			Refresh();
			linePos = -1;
		}

		/// <summary>
		/// Refreshes with the line turned off; re-rendering the buffer covers the previous line.
		/// </summary>
		public void RemoveLine()
		{
			linePos = -1;
			mDirtyLine = true;
			Refresh();
		}

		/// <summary>
		/// Makes the next paint clear the buffer and redraw the sections.
		/// </summary>
		public void ForceDirty()
		{
			mDirtySections = true;
		}
        #endregion

        /// <summary>
        /// Creates pictureBoxNew and loads its image from the control's resources; the constructor
        /// reads that image right after this call.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DoubleBufferedPanel));
            this.pictureBoxNew = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxNew)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBoxNew
            // 
            this.pictureBoxNew.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxNew.Image")));
            this.pictureBoxNew.Location = new System.Drawing.Point(0, 0);
            this.pictureBoxNew.Name = "pictureBoxNew";
            this.pictureBoxNew.Size = new System.Drawing.Size(100, 50);
            this.pictureBoxNew.TabIndex = 0;
            this.pictureBoxNew.TabStop = false;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxNew)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
