using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ScreencastRecorder
{
    /// <summary>
    /// Records the area into a new temporary file from the moment it is created; the constructor
    /// throws if the capture cannot start. Stop ends it with CaptureComplete; Discard, or closing
    /// the window, deletes the file and ends it with CaptureDiscarded; Restart throws the capture
    /// away and begins a new one.
    /// </summary>
    public partial class Record : Form
    {
        private RecordArea ra;
        private WmvScreenCap cap;
        private String fileName = Path.GetTempFileName();
        private CaptureEndState endState = CaptureEndState.None;

        public Record(RecordArea ra)
        {
            InitializeComponent();
            this.ra = ra;
            Rectangle screen = Screen.PrimaryScreen.Bounds;
            // Kept in the lower right corner, out of the way of the area.
            Location = new Point(screen.Right - Width, screen.Bottom - Height);
            StartCapture();
        }

        public String FileName
        {
            get { return fileName; }
        }

        public CaptureEndState EndState
        {
            get { return endState; }
        }

        private void StartCapture()
        {
            cap = new WmvScreenCap(fileName, Screen.PrimaryScreen.Bounds, ra.SelectionLocation);
            cap.Paused += new WmvScreenCap.DelPaused(cap_Paused);
            cap.Recording += new WmvScreenCap.DelRecording(cap_Recording);
            cap.Stopped += new WmvScreenCap.DelStopped(cap_Stopped);
            cap.Record();
        }

        private void EndCapture()
        {
            cap.Stop();
            File.Delete(fileName);
        }

        private void cap_Recording()
        {
            btPause.Text = "Pause";
            btPause.Enabled = btStop.Enabled = btRestart.Enabled = btDiscard.Enabled = true;
            ra.DrawState = DrawAreaStates.Record;
        }

        private void cap_Paused()
        {
            btPause.Text = "Resume";
            ra.DrawState = DrawAreaStates.Pause;
        }

        private void cap_Stopped()
        {
            btPause.Enabled = btStop.Enabled = btRestart.Enabled = btDiscard.Enabled = false;
            ra.DrawState = DrawAreaStates.Stop;
        }

        private void btPause_Click(object sender, EventArgs e)
        {
            if (cap.Running)
                cap.Pause();
            else
                cap.Record();
        }

        private void btStop_Click(object sender, EventArgs e)
        {
            endState = CaptureEndState.CaptureComplete;
            Close();
        }

        private void btDiscard_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btRestart_Click(object sender, EventArgs e)
        {
            endState = CaptureEndState.CaptureRestart;
            EndCapture();
            StartCapture();
        }

        private void Record_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (endState == CaptureEndState.CaptureComplete)
            {
                cap.Stop();
                return;
            }

            EndCapture();
            endState = CaptureEndState.CaptureDiscarded;
        }
    }
}
