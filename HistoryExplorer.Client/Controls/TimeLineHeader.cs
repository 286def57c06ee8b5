using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using HistoryExplorer.Client.Logic;

namespace HistoryExplorer.Client.Controls
{
    /// <summary>
    /// The date header above the timeline. Positions are in outerPanel coordinates and may lie
    /// far outside the control; only the visible part is drawn. Group headers (long labels such as
    /// "MMMM yyyy") take the upper half and section headers the lower half, or the whole height
    /// when there are no groups. Sections are shaded by order like the bands of
    /// DoubleBufferedPanel, so they line up with them.
    /// </summary>
    public class TimeLineHeader : Panel
    {
        private class Header
        {
            public int order;
            public string title;
            public int left;
            public int right;
            public bool isGroup;
        }

        private List<Header> mHeaders = new List<Header>();
        private Brush brush230 = new SolidBrush(Color.FromArgb(230, 230, 230));

        public TimeLineHeader()
        {
            DoubleBuffered = true;
        }

        public void ResetHeader()
        {
            mHeaders.Clear();
        }

        /// <summary>
        /// The last argument is the "paint now" flag of DoubleBufferedPanel.AddSection; the header
        /// is painted by PaintVisibleHeaders instead, so it is not used.
        /// </summary>
        public void AddHeader(int order, string title, int left, int right, bool isGroup, bool paintNow)
        {
            Header h = new Header();
            h.order = order;
            h.title = title;
            h.left = left;
            h.right = right;
            h.isGroup = isGroup;
            mHeaders.Add(h);
        }

        /// <summary>
        /// Renders the headers into a bitmap that becomes the background image. A label is centred
        /// on the visible part of its span and left out when it does not fit there.
        /// </summary>
        public void PaintVisibleHeaders()
        {
            int width = Math.Max(Width, 1);
            int height = Math.Max(Height, 1);
            Bitmap bmp = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bmp))
            using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
            {
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                g.Clear(BackColor);
                int middle = mHeaders.Exists(delegate(Header h) { return h.isGroup; }) ? height / 2 : 0;
                foreach (Header h in mHeaders)
                {
                    if (h.right < 0 || h.left >= width)
                        continue;
                    Rectangle r = h.isGroup ? new Rectangle(h.left, 0, h.right - h.left, middle)
                                            : new Rectangle(h.left, middle, h.right - h.left, height - middle);
                    if (!h.isGroup && !Utils.IsOdd(h.order))
                        g.FillRectangle(brush230, r);
                    g.DrawLine(Pens.DarkGray, r.Left, r.Top, r.Left, r.Bottom);

                    int left = Math.Max(r.Left, 0);
                    int right = Math.Min(r.Right, width);
                    if (g.MeasureString(h.title, Font).Width <= right - left)
                        g.DrawString(h.title, Font, Brushes.Black, new RectangleF(left, r.Top, right - left, r.Height), format);
                }
                if (middle > 0)
                    g.DrawLine(Pens.DarkGray, 0, middle, width, middle);
                g.DrawLine(Pens.DarkGray, 0, height - 1, width, height - 1);
            }
            Image old = BackgroundImage;
            BackgroundImage = bmp;
            if (old != null)
                old.Dispose();
        }
    }
}
