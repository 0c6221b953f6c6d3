/*
 * Records screencasts for real and checks the files with ffprobe and ffmpeg, once through
 * WmvScreenCap alone and otherwise through the main window. Record queues steps for the setup, the
 * recording dialog and, when given, the title dialog, then clicks the record button. The steps run
 * in queue order, each once its window shows, even inside the dialogs' modal loops, so the click
 * returns with the flow finished. Ui.Run resets the settings first, so each test writes the area
 * into them itself. The checks cover events, codecs, frame size, duration, pixel colours, the grid
 * and the UnsavedFiles setting.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static ScreencastRecorder.Persistence;

namespace ScreencastRecorder.Tests
{
    public class CaptureTests
    {
        /// <summary>
        /// Every recording covers this 320 by 240 area, so ffprobe reporting 320|240 shows that the
        /// frame follows the area and not the screen.
        /// </summary>
        static readonly Rectangle Area = new Rectangle(100, 80, 320, 240);

        /// <summary>
        /// ffprobe prints the duration with a point as decimal separator, hence the invariant
        /// culture; empty output, as for a missing file, makes Parse throw.
        /// </summary>
        static double Seconds(string file)
        {
            return double.Parse(Ui.Probe(file, "format=duration"), CultureInfo.InvariantCulture);
        }

        /// <summary>Records a new screencast through the main window: Record in the setup, then
        /// what the test does in the recording dialog and in the title dialog.</summary>
        static MainForm Record(Action<Record> recording, Action<TitleEdit> title = null)
        {
            // Set before the main window exists because the setup places the record area where the
            // settings say.
            Persistor.Left = Area.X; Persistor.Top = Area.Y; Persistor.Width = Area.Width; Persistor.Height = Area.Height;
            MainForm main = Ui.Main();
            // Queued in the order the windows appear; a title step that never matched would stay
            // in the queue and fail the test in Ui.Run, so it is added only when given.
            Ui.Expect<RecordSetup>(rs => Ui.Press(rs, "Record"));
            Ui.Expect<Record>(recording);
            if (title != null)
                Ui.Expect<TitleEdit>(title);
            // Runs the record flow by reflection; the main window hides during the setup and must
            // be visible again once the flow ends.
            Ui.Call(main, "button1_Click", null, null);
            Assert.True(main.Visible);
            return main;
        }

        /// <summary>
        /// Press defers the Save click, so both texts are in place before it runs.
        /// </summary>
        static void Title(TitleEdit te, string title, string description)
        {
            Ui.Get<TextBox>(te, "tbTitle").Text = title;
            Ui.Get<TextBox>(te, "tbDescription").Text = description;
            Ui.Press(te, "Save");
        }

        [Fact]
        public void ScreenCapMakesAWmvOfTheArea()
        {
            Ui.Run(() =>
            {
                string file = Path.Combine(Ui.Temp, Guid.NewGuid().ToString());
                WmvScreenCap cap = new WmvScreenCap(file, Screen.PrimaryScreen.Bounds, Area);
                string events = "";
                // Each event appends its word, so the final string records both the count and the
                // order of the events.
                cap.Recording += () => events += "recording ";
                cap.Paused += () => events += "paused ";
                cap.Stopped += () => events += "stopped";
                cap.Record();
                Assert.True(cap.Running);
                Ui.Wait(1500);
                // Pause followed by Record resumes the same capture, which raises Recording a
                // second time.
                cap.Pause();
                cap.Record();
                Ui.Wait(1500);
                cap.Stop();

                Assert.Equal("recording paused recording stopped", events);
                // One line per stream: the video stream with codec and size, then the audio stream
                // with its codec only.
                Assert.Equal("wmv2|320|240\nwmav2", Ui.Probe(file, "stream=codec_name,width,height"));
                // About three seconds were recorded in two parts of 1.5 seconds; the range leaves
                // room for timing.
                Assert.InRange(Seconds(file), 2, 4);
            });
        }

        [Fact]
        public void RecordPauseResumeStopThenSaveATitle()
        {
            Ui.Run(() =>
            {
                MainForm main = Record(rec =>
                {
                    Ui.Wait(3000);
                    Ui.Press(rec, "Pause");
                    Ui.Wait(2000);
                    Ui.Press(rec, "Resume");
                    Ui.Wait(2000);
                    Ui.Press(rec, "Stop");
                }, te => Title(te, "A clock", "It ticks."));

                ScreenCast sc = Ui.Casts(main).Single();
                Assert.Equal("A clock", Ui.Get<DataGridView>(main, "grdCasts").Rows[0].Cells["Title"].FormattedValue);
                Assert.Equal("It ticks.", sc.Description);
                // The first line of the probe output is the video stream.
                Assert.Equal("320|240", Ui.Probe(sc.FileName, "stream=width,height").Split('\n')[0]);
                Assert.InRange(Seconds(sc.FileName), 4, 8);
                // Saving a title leaves the file listed as unsaved; the list holds the path
                // followed by a semicolon.
                Assert.Equal(sc.FileName + ";", Persistor.UnsavedFiles);
            }, 90);
        }

        /// <summary>The colour at x, y of the recording's frame at one second.</summary>
        static Color Pixel(string file, int x, int y)
        {
            // ffmpeg seeks to one second, keeps one frame, converts it to 24-bit RGB, crops it to
            // the single pixel at x, y and writes its three raw bytes to standard output.
            Process p = Process.Start(new ProcessStartInfo("ffmpeg", "-v error -ss 1 -i \"" + file + "\" -frames:v 1 -vf format=rgb24,crop=1:1:" + x + ":" + y + " -f rawvideo -pix_fmt rgb24 -")
            { UseShellExecute = false, RedirectStandardOutput = true });
            byte[] rgb = new byte[3];
            p.StandardOutput.BaseStream.Read(rgb, 0, 3);
            p.WaitForExit();
            // The bytes come red, green, blue in that order.
            return Color.FromArgb(rgb[0], rgb[1], rgb[2]);
        }

        static bool Near(Color a, Color b)
        {
            // The channel differences summed must stay below 60: Lime (0, 255, 0) against (10,
            // 240, 5) gives 10 + 15 + 5 = 30, which counts as near.
            return Math.Abs(a.R - b.R) + Math.Abs(a.G - b.G) + Math.Abs(a.B - b.B) < 60;
        }

        [Fact]
        public void TheRecordingShowsWhatLiesInTheAreaAndNotTheAreaWindow()
        {
            // A window of a known colour, open before the area, that the area covers only in part.
            Process green = Ui.XProgram("xlogo", "-bg #00ff00 -fg #00ff00 -geometry 160x100+" + (Area.X - 60) + "+" + (Area.Y + 40));
            // The try ensures xlogo is killed even when the test fails, so its window does not
            // linger over later tests.
            try
            {
                Ui.Run(() =>
                {
                    MainForm main = Record(rec =>
                    {
                        Ui.Wait(2500);
                        Ui.Press(rec, "Stop");
                    }, te => Title(te, "Green", ""));

                    string file = Ui.Casts(main).Single().FileName;
                    // xlogo spans screen x 40 to 200 and y 120 to 220; frame point 50, 90 is
                    // screen 150, 170, inside it, so the recording must show green there.
                    Assert.True(Near(Color.Lime, Pixel(file, 50, 90)));
                    // Frame point 250, 180 is screen 350, 260, outside xlogo; it must not have the
                    // control colour of a form face drawn over the area.
                    Assert.False(Near(SystemColors.Control, Pixel(file, 250, 180)));
                }, 90);
            }
            finally
            {
                green.Kill();
            }
        }

        [Fact]
        public void DiscardAndDeleteLeaveNoRowAndNoFile()
        {
            Ui.Run(() =>
            {
                string discarded = null, deleted = null;
                MainForm main = Record(rec =>
                {
                    // The file name is taken while recording, before the press ends the dialog.
                    discarded = rec.FileName;
                    Ui.Wait(1000);
                    // Discard ends the flow without a title dialog, which is why this Record gets
                    // no title step.
                    Ui.Press(rec, "Discard");
                });
                Assert.Empty(Ui.Casts(main));
                // Disposed so that the second Record works with a fresh main window.
                main.Dispose();

                // Stop leads to the title dialog, where Delete drops the new cast.
                main = Record(rec =>
                {
                    deleted = rec.FileName;
                    Ui.Wait(1000);
                    Ui.Press(rec, "Stop");
                }, te => Ui.Press(te, "Delete"));
                Assert.Empty(Ui.Casts(main));
                // Both files must be gone from disk, not only from the grid.
                Assert.False(File.Exists(discarded) || File.Exists(deleted));
                Assert.Equal("", Persistor.UnsavedFiles);
            }, 90);
        }

        [Fact]
        public void RestartKeepsOnlyTheSecondCapture()
        {
            Ui.Run(() =>
            {
                MainForm main = Record(rec =>
                {
                    Ui.Wait(4000);
                    // Restart after four seconds; 100 ms later the dialog reports the restart as
                    // its end state while it stays open for Stop.
                    Ui.Press(rec, "Restart");
                    Ui.Wait(100);
                    Assert.Equal(CaptureEndState.CaptureRestart, rec.EndState);
                    Ui.Wait(1500);
                    Ui.Press(rec, "Stop");
                }, te => Title(te, "Second", ""));

                // Only the 1.5 seconds after the restart are kept: the range 1 to 3 excludes the
                // four seconds before it.
                Assert.InRange(Seconds(Ui.Casts(main).Single().FileName), 1, 3);
            }, 90);
        }

        [Fact]
        public void TheTitleLinkEditsTheTitleAndPreviewHandsTheRecordingToTheSystem()
        {
            Ui.Run(() =>
            {
                // A one-second WMV listed as unsaved shows up as the grid's first row.
                string wmv = Ui.Wmv(1);
                Persistor.UnsavedFiles = wmv + ";";
                MainForm main = Ui.Main();
                // Clicking the Title cell opens the title dialog without blocking, so the test
                // finds it among the open forms.
                Ui.ClickCell(main, "Title", 0);

                TitleEdit te = Application.OpenForms.OfType<TitleEdit>().Single();
                // Delete is hidden when editing the title of an existing cast.
                Assert.False(Ui.Get<Button>(te, "btDelete").Visible);
                Ui.Get<Button>(te, "btPreview").PerformClick();
                // Preview hands a copy with the .wmv extension to the system, which the browser
                // script records in the opened file.
                Assert.Equal(wmv + ".wmv", Ui.LastOpened());

                Title(te, "Renamed", "New description");
                // Save runs deferred, so the test pumps until the dialog is disposed before
                // reading the grid.
                Ui.Pump(() => te.IsDisposed);
                Assert.Equal("Renamed", Ui.Get<DataGridView>(main, "grdCasts").Rows[0].Cells["Title"].FormattedValue);
                Assert.Equal("New description", Ui.Casts(main).Single().Description);
            });
        }
    }
}
