/*
 * Shows encoding progress in a progress bar and three labels, extrapolating total and remaining
 * time linearly from the wall-clock time elapsed since construction.
 */
using System;
using System.Windows.Forms;

namespace ScreencastRecorder {
    class ProgressBarUpdater {
        ProgressBar pb;
        Label dur, est, rem;

        long total;
        /// <summary>
        /// Timing starts at construction, so the instance should be created when encoding begins.
        /// </summary>
        DateTime start = DateTime.Now;
        
        public ProgressBarUpdater (ProgressBar pb, Label dur,Label est,Label rem, long total) {
            this.total = total;
            this.dur = dur;
            this.est = est;
            this.rem = rem;
            this.pb = pb;
            this.pb.Minimum = 0;
            this.pb.Maximum = 100;
            this.pb.Value = 0;
        }
        public void UpdateProgress(long completed) {
            // Position zero would make comp 0 and the estimate infinite. The rem label is left
            // unchanged.
            if (completed == 0) {
                this.dur.Text = "";
                this.est.Text = "";
                return;
            }
            // Example: 25 of 100 done after 30 s gives a bar value of 25, an estimate of 120 s and
            // 90 s remaining. Ceiling turns 0.251 into 26.
            double comp = (double)completed / total;
            pb.Value = (int)Math.Ceiling(comp * 100);
            TimeSpan elapsed = DateTime.Now - start;
            dur.Text = "Elapsed time: " + elapsed.Minutes + ":" + elapsed.Seconds.ToString("00");
            double secsEst = elapsed.TotalSeconds * (1 / comp);
            secsEst = Math.Ceiling(secsEst);
            TimeSpan estimate = new TimeSpan(0, 0, 0, (int)secsEst);

            est.Text = "Estimated time: " + estimate.Minutes + ":" + estimate.Seconds.ToString("00");
            TimeSpan remain = estimate - elapsed;
            this.rem.Text = "Estimated time remaining: " + remain.Minutes + ":" + remain.Seconds.ToString("00");
            Application.DoEvents(); // so the label will update properly.
        }

    }
}
