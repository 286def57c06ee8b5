using System;
using System.Drawing;
using HistoryExplorer.Client.Logic;

namespace HistoryExplorer.Client.Model {
    /// <summary>
    /// A blob is a file-event that is drawn on the timeline control.
    /// </summary>
    public class Blob : IDisposable {
        /// <summary>
        /// All brushes are static and shared by every blob, and some are system brushes, so none
        /// may be disposed per instance.
        /// </summary>
        private static Brush deletedBrush = Brushes.Gray;
        //Green #83 CE 4E
        private static Brush brush = new SolidBrush(Color.FromArgb(131, 206, 78));
        //Selected green #6D B5 39
        private static Brush selectedBrush = new SolidBrush(Color.FromArgb(109, 181, 57));
        //Marked green #87 B5 69
        private static Brush markedBrush = new SolidBrush(Color.FromArgb(135, 181, 105));
        //Marked and selected green #6D B5 39
        private static Brush markedAndSelectedBrush = new SolidBrush(Color.FromArgb(109, 181, 57));

        //Dissabled files - grayish #99 97 99
        private static Brush brushDissabled = new SolidBrush(Color.FromArgb(153, 151, 153));
        //Dissabled folders - grayish #B7 B5 B7
        private static Brush brushDissabledFolder = new SolidBrush(Color.FromArgb(183, 181, 183));
        
        //Selected lighter grayish #6B 6A 6B
        private static Brush selectedBrushDissabled = new SolidBrush(Color.FromArgb(107, 106, 107));
        //Marked lighter grayish #84 82 84
        private static Brush markedBrushDissabled = new SolidBrush(Color.FromArgb(132, 130, 132));
        //Marked and selected lighter grayish #6B 6A 6B
        private static Brush markedAndSelectedBrushDissabled = new SolidBrush(Color.FromArgb(107, 106, 107));

        //Red #E0 6B 60
        private static Brush brushDeleted = new SolidBrush(Color.FromArgb(224, 107, 96));
        //Selected red #C1 5E 53
        private static Brush selectedBrushDeleted = new SolidBrush(Color.FromArgb(193, 94, 83));
        //Marked red #C6 74 6D
        private static Brush markedBrushDeleted = new SolidBrush(Color.FromArgb(198, 116, 109));
        //Marked and selected red #C1 5E 53
        private static Brush markedAndSelectedBrushDeleted = new SolidBrush(Color.FromArgb(193, 94, 83));

        //Yellow files #FF C7 47
        private static Brush brushWithComment = new SolidBrush(Color.FromArgb(255, 199, 71));
        //Selected yellow files #EA AE 2C
        private static Brush selectedBrushWithComment = new SolidBrush(Color.FromArgb(234, 174, 44));
        //Marked yellow #D8 B3 56
        private static Brush markedBrushWithComment = new SolidBrush(Color.FromArgb(216, 179, 86));
        //Marked and yellow #EA AE 2C
        private static Brush markedAndSelectedBrushWithComment = new SolidBrush(Color.FromArgb(234, 174, 44));
        //Last-version blue #69 85 D7
        private static Brush brushLast = new SolidBrush(Color.FromArgb(105, 133, 215));
        //Selected last-version blue ButtonHighLight
        private static Brush selectedBrushLast = SystemBrushes.Highlight;
        //Marked last-version blue #69 78 B9
        private static Brush markedBrushLast = new SolidBrush(Color.FromArgb(105, 120, 185));
        //Marked and selected last-version blue ButtonHighLight
        private static Brush markedAndSelectedBrushLast = SystemBrushes.Highlight;


        public FileState fileState;
        public Rectangle bounds;
        public bool selected;
        public bool marked;
        /// <summary>
        /// Accessible doesn't mean that the actual file can be accesses, only that bookeeping indecates that there was
        /// in this point of time a file stored in the database for this point of time.
        /// </summary>
        public bool accessible;

        /// <summary>
        /// A blob is accessible only when event info exists and is flagged as stored in the
        /// database. A null mFileEventInfo gives false.
        /// </summary>
        public Blob(FileState fileEvent_) {
            this.fileState = fileEvent_;
            if (fileState.mFileEventInfo != null && fileState.mFileEventInfo.inDB) {
                accessible = true;
            } else {
                accessible = false;
            }
        }

        /// <summary>
        /// The selection and mark state picks one of four brush sets. Within each set, Deleted
        /// wins, then inaccessible, then a comment, then an end date for older versions, and the
        /// open-ended latest version is blue. Marked-and-selected uses the same colour as selected
        /// in every set, so a mark does not show on a selected blob.
        /// </summary>
        public System.Drawing.Brush GetBrush() {
            if (selected && marked) {
                if (fileState.mEventType == EventType.Deleted) {
                    return markedAndSelectedBrushDeleted;
                } else if (!accessible) {
                    return markedAndSelectedBrushDissabled;
                } else if (!String.IsNullOrEmpty(fileState.mComment)) {
                    return markedAndSelectedBrushWithComment;
                } else if (fileState.mHasEndDate) { 
                    return markedAndSelectedBrush;
                } else {
                    return markedAndSelectedBrushLast;
                }
            } else if (selected) {
                if (fileState.mEventType == EventType.Deleted) {
                    return selectedBrushDeleted;
                } else if (!accessible) {
                    return selectedBrushDissabled;
                } else if (!String.IsNullOrEmpty(fileState.mComment)) {
                    return selectedBrushWithComment;
                } else if (fileState.mHasEndDate) {
                    return selectedBrush;
                } else {
                    return selectedBrushLast;
                }
            } else if (marked) {
                if (fileState.mEventType == EventType.Deleted) {
                    return markedBrushDeleted;
                } else if (!accessible) {
                    return markedBrushDissabled;
                } else if (!String.IsNullOrEmpty(fileState.mComment)) {
                    return markedBrushWithComment;
                } else if (fileState.mHasEndDate) {
                    return markedBrush;
                } else {
                    return markedBrushLast;
                }
            }
            if (fileState.mEventType == EventType.Deleted) {
                return brushDeleted;
            } else if (!accessible) {
                // Only the plain set draws inaccessible folders lighter than files. This is also
                // the only branch that calls mFileWrapper, so mFileWrapper must be set here.
                if (fileState.mFileWrapper.IsFolder()) {
                    return brushDissabledFolder;
                }
                return brushDissabled;
            } else if (!String.IsNullOrEmpty(fileState.mComment)) {
                return brushWithComment;
            } else if (fileState.mHasEndDate) {
                return brush;
            } else {
                return brushLast;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// There is nothing to release, because every brush is a shared static.
        /// </summary>
        public void Dispose() {
        }

        #endregion
    }
}
