using System;
using System.Windows.Forms;

namespace HistoryExplorer.Client.Forms
{
    /// <summary>
    /// Base of the tray pop-ups. With fadeInOnShow the form fades in when it is first shown.
    /// FadeOut fades it away and hides it, then closes it when asked to; FadeIn cancels a fade
    /// out in progress and shows the form fully again.
    /// </summary>
    public class DlgFaderBase : Form
    {
        private Timer fadeTimer = new Timer();
        private bool fadeInOnShow;
        private double fadeStep;
        private bool closeWhenFaded;

        public DlgFaderBase(bool fadeInOnShow)
        {
            this.fadeInOnShow = fadeInOnShow;
            fadeTimer.Interval = 50;
            fadeTimer.Tick += new EventHandler(FadeTimerTick);
        }

        protected override void OnLoad(EventArgs e)
        {
            if (fadeInOnShow)
            {
                Opacity = 0;
                fadeStep = 0.1;
                fadeTimer.Start();
            }
            base.OnLoad(e);
        }

        public void FadeIn()
        {
            if (IsDisposed)
                return;
            fadeTimer.Stop();
            closeWhenFaded = false;
            Opacity = 1;
        }

        /// <summary>
        /// May be called again while fading or after the form was hidden; a form that is already
        /// hidden is only closed, when closeWhenFaded is set.
        /// </summary>
        public void FadeOut(bool closeWhenFaded)
        {
            if (IsDisposed || Disposing)
                return;
            if (!Visible)
            {
                if (closeWhenFaded)
                    Close();
                return;
            }
            this.closeWhenFaded = this.closeWhenFaded || closeWhenFaded;
            fadeStep = -0.1;
            fadeTimer.Start();
        }

        private void FadeTimerTick(object sender, EventArgs e)
        {
            double opacity = Opacity + fadeStep;
            if (fadeStep > 0 && opacity >= 1)
            {
                fadeTimer.Stop();
                Opacity = 1;
            }
            else if (fadeStep < 0 && opacity <= 0)
            {
                fadeTimer.Stop();
                Hide();
                if (closeWhenFaded)
                    Close();
            }
            else
            {
                Opacity = opacity;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                fadeTimer.Stop();
                fadeTimer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
