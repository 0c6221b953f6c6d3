using System;
using System.Drawing;
using System.Windows.Forms;
using static ScreencastRecorder.Persistence;

namespace ScreencastRecorder
{
    /// <summary>
    /// Sets up a recording: shows the area and lists the open program windows. Choosing one brings
    /// it to the front and fits it into the area; a window that will not take the area's size gives
    /// the area its own place instead. Record ends it with Results OK, anything else with Cancel.
    /// </summary>
    public partial class RecordSetup : Form
    {
        private RecordArea ra;
        private DialogResult results = DialogResult.Cancel;

        public RecordSetup(RecordArea ra, Size boundSize)
        {
            InitializeComponent();
            this.ra = ra;
            // Kept in the lower right corner, out of the way of the area.
            Location = new Point(boundSize.Width - Width, boundSize.Height - Height);
            ra.Move += new EventHandler(ra_Changed);
            ra.Resize += new EventHandler(ra_Changed);
        }

        public DialogResult Results
        {
            get { return results; }
        }

        private void RecordSetup_Load(object sender, EventArgs e)
        {
            ra.Show();
            ra_Changed(ra, EventArgs.Empty);

            foreach (Window w in Win32.GetWindows())
                lbWindows.Items.Add(w);

            foreach (Window w in lbWindows.Items)
                if (w.Title == Persistor.SelectedProgram)
                {
                    lbWindows.SelectedItem = w;
                    break;
                }
        }

        private void ra_Changed(object sender, EventArgs e)
        {
            Rectangle r = ra.SelectionLocation;
            lArea.Text = "Area: " + r.Width + " x " + r.Height + " at " + r.X + ", " + r.Y;
        }

        private void lbWindows_SelectedIndexChanged(object sender, EventArgs e)
        {
            Window w = (Window)lbWindows.SelectedItem;
            if (w == null)
                return;

            Persistor.SelectedProgram = w.Title;
            w.PullToFront();

            if (w.SetWindowLocation(ra.SelectionLocation) != SetLocResults.Sucess)
                ra.SelectionLocation = w.Location;
        }

        private void btRecord_Click(object sender, EventArgs e)
        {
            results = DialogResult.OK;
            Close();
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
